/*
 * While enabled, plays the object's Animation again and again after random gaps between
 * minimumInterval and maximumInterval seconds, and each play schedules the next one. Disabling
 * cancels the schedule and sets the default clip's time back to its start.
 */
using UnityEngine;

public class PlayAnimationAtRandomInterval : MonoBehaviour {
    public float minimumInterval = 1;
    public float maximumInterval = 5;

    private Animation anim;

    private void OnEnable() {
        anim = GetComponent<Animation>();
        Invoke(nameof(PlayAnimation), Random.Range(minimumInterval, maximumInterval));
    }

    private void PlayAnimation() {
        anim.Play();
        Invoke(nameof(PlayAnimation), Random.Range(minimumInterval, maximumInterval));
    }

    private void OnDisable() {
        if (anim != null) {
            anim[anim.clip.name].normalizedTime = 0;
            anim.Play();
            anim.Stop();
        }
        CancelInvoke(nameof(PlayAnimation));
    }
}
