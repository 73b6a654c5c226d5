/*
 * Lets outside calls, such as UnityEvents or the context menu, pick a clip, set its speed and play
 * it on the required Animation component. Each method first fetches that component if the field is
 * empty.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationFunctions : MonoBehaviour
{
    public Animation animationComponent;

    void OnEnable()
    {
        TryGetAnimationComponent();
    }

    public void SetAnimationPlaySpeed(float speed)
    {
        TryGetAnimationComponent();
        
        var animationClip = animationComponent.clip;
        var state = animationComponent[animationClip.name];
        state.speed = speed;
        
        if (speed < 0)
        {
            // Reversed playback starts from the clip's end. A 2-second clip at speed -1 runs from
            // time 2 down to 0.
            state.time = animationClip.length;
        }
    }

    public void SetAnimationClipToPlay(AnimationClip clip)
    {
        TryGetAnimationComponent();
        animationComponent.clip = clip;
    }
    
    [ContextMenu("Play Animation")]
    public void PlayAnimation()
    {
        TryGetAnimationComponent();
        animationComponent.Play();
    }

    private void TryGetAnimationComponent()
    {
        if (animationComponent == null)
        {
            animationComponent = GetComponent<Animation>();
        }
    }
}
