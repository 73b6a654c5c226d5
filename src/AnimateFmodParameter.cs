using System.Collections;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Pushes parameterValue to an FMOD event whenever it changes, so an Animator can drive an FMOD
/// parameter by animating this field.
/// </summary>
public class AnimateFmodParameter : MonoBehaviour
{
    public string parameterName = "unassigned parameter name";
    public float parameterValue;

    [Space]
    [Help("Leave the Event Emitter field empty for it to affect the Background Music.", MessageType.Info)]
    public StudioEventEmitter eventEmitter;

    // The previous parameter value seen by this script.
    private float _prevParamVal;

    // Find the Studio Event Emitter on the same GameObject if one is not set by the user.
    private IEnumerator Start()
    {
        // Avoid Awake order of execution issues by waiting a frame.
        yield return new WaitForSeconds(0.1f);
        if (eventEmitter == null)
        {
            eventEmitter = GetComponent<StudioEventEmitter>();
        }
        // Falls back to the persistent background music emitter only when this GameObject has no
        // emitter of its own.
        if (eventEmitter == null && BackgroundMusic.Instance != null)
        {
            eventEmitter = BackgroundMusic.Instance.GetBackgroundMusicEventEmitter();
        }
    }

    private void Update()
    {
        // Only set parameter values if:
        // 1) We have a Studio Event Emitter
        // 2) The parameter value has actually changed.
        if (eventEmitter == null || Mathf.Abs(parameterValue - _prevParamVal) < 0.0001f)
        {
            return;
        }

        eventEmitter.EventInstance.setParameterByName(parameterName, parameterValue);
        _prevParamVal = parameterValue;
    }
}
