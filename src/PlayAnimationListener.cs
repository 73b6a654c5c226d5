/*
 * Poses the default clip at the listener value, read as seconds, and holds it there with playback
 * speed zero.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PlayAnimationListener : Listener
{
    public Animation anim;

    public override void ValueChanged(float newValue)
    {
        string clipName = anim.clip.name;
        
        anim[clipName].time = newValue;
        anim[clipName].speed = 0;
        anim.Play(clipName);
    }
}
