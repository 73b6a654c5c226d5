/*
 * Plays audioEvent once at this object's position when triggerAudioEvent turns from false to true;
 * setting it back to false lets the next true play again.
 */
using UnityEngine;

public class FmodAnimationEvent : MonoBehaviour
{
    [FMODUnity.EventRef]
    public string audioEvent;
    [Space]
    public bool triggerAudioEvent;
    private bool _prevTriggerAudioEvent;

    private void Update()
    {
        if (triggerAudioEvent == _prevTriggerAudioEvent)
        {
            return;
        }

        if (triggerAudioEvent)
        {
            FMODUnity.RuntimeManager.PlayOneShot(audioEvent, transform.position);
        }
        _prevTriggerAudioEvent = triggerAudioEvent;
    }
}
