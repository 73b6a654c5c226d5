/*
 * On each enable, plays the default clip of this object's Animation from a random normalized time,
 * frozen there with speed 0 unless shouldAnimate is set.
 */
using UnityEngine;

public class SetRandomAnimationFrame : MonoBehaviour
{
    public bool shouldAnimate;

    private Animation _animation;

    private void OnEnable()
    {
        _animation ??= GetComponent<Animation>();
        var transformClip = _animation.clip;
        _animation[transformClip.name].normalizedTime = Random.Range(0f, 1f);
        if (!shouldAnimate) _animation[transformClip.name].speed = 0f;
        _animation.Play(transformClip.name);
    }
}
