/*
 * Runs the base trigger update for each received value, then copies that value into a float
 * parameter on the required sibling Animator.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorTrigger_TriggerSystem : Trigger
{
    public string animatorParameter;
    
    private Animator _animator;

    private void Start()
    {
        _animator = GetComponent<Animator>();
    }

    public override void OnTriggerUpdateReceived(float value)
    {
        base.OnTriggerUpdateReceived(value);
        _animator.SetFloat(animatorParameter, value);
    }
}
