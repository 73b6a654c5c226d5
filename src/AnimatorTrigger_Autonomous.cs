/*
 * Pushes one Animator parameter, chosen in the inspector and held in a local field, to the
 * assigned Animator. The SetTriggerValue overloads only store a value. A stored value reaches the
 * Animator only when UpdateAnimatorParameter runs, either from Update when updateContinuously is
 * set or from an explicit call.
 */
using System;
using UnityEngine;

public class AnimatorTrigger_Autonomous : MonoBehaviour
{
    public enum ParameterType
    {
        Boolean,
        Int,
        Float,
        Trigger
    }

    public ParameterType parameterType;

    public bool boolValue;
    public int intValue;
    public float floatValue;

    public Animator animator;

    public string parameterName = "Parameter Name";

    public bool updateContinuously;

    private void Update()
    {
        if (updateContinuously)
        {
            UpdateAnimatorParameter();
        }
    }

    public void SetTriggerValue(bool newValue)
    {
        boolValue = newValue;
    }

    public void SetTriggerValue(int newValue)
    {
        intValue = newValue;
    }

    public void SetTriggerValue(float newValue)
    {
        floatValue = newValue;
    }

    /// <summary>
    /// Picks the Animator call from parameterType. The Trigger case ignores the stored values, so
    /// with updateContinuously on it fires the trigger every frame.
    /// </summary>
    public void UpdateAnimatorParameter()
    {
        switch (parameterType)
        {
            case ParameterType.Boolean:
                animator.SetBool(parameterName, boolValue);
                break;
            case ParameterType.Int:
                animator.SetInteger(parameterName, intValue);
                break;
            case ParameterType.Float:
                animator.SetFloat(parameterName, floatValue);
                break;
            case ParameterType.Trigger:
                animator.SetTrigger(parameterName);
                break;
        }
    }
}
