/*
 * Gives the default clip of this object's Animation a random speed within animationSpeedRange,
 * either on enable or when SetAnimationSpeed is called after an enable.
 */
using UnityEngine;

public class SetRandomAnimationSpeed : MonoBehaviour
{
    public bool setSpeedOnEnable = true;

    [MinMaxSlider(-2, 2)]
    public Vector2 animationSpeedRange = new Vector2(0.5f, 1);

    private Animation _animation;

    private void OnEnable()
    {
        _animation ??= GetComponent<Animation>();
        if (setSpeedOnEnable)
        {
            SetAnimationSpeed();
        }
    }

    public void SetAnimationSpeed()
    {
        var transformClip = _animation.clip;
        var randomSpeed = Random.Range(animationSpeedRange.x, animationSpeedRange.y);
        _animation[transformClip.name].speed = randomSpeed;
        // A negative speed plays backwards, so the clip starts at its end; e.g. a draw of -1.2
        // begins at transformClip.length.
        if (randomSpeed < 0)
        {
            _animation[transformClip.name].time = transformClip.length;
        }
    }
}
