/*
 * Passes each value the base listener reports to a float parameter on an Animator, falling back to
 * this object's own Animator.
 */
using UnityEngine;

public class AnimatorListener : Listener
{
    public string animatorParameter;
    public Animator animator;
    
    private void Start()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }
    
    public override void ValueChanged(float newValue)
    {
        animator.SetFloat(animatorParameter, newValue);
    }
}
