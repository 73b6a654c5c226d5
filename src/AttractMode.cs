/*
 * Shows an attract-mode video overlay after a stretch without input and hides it again. Update
 * compares the seconds since the last recorded input with displayAttractModeVideoCountdown and
 * calls StartAttractMode or StopAttractMode. Those hand off to the FadeAttractScreen coroutine,
 * which plays or pauses the video and fades a CanvasGroup in or out. _fadeCoroutine tracks the
 * fade in progress, and _isShowingAttractMode records which state the screen is in. Start destroys
 * the component's own GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Video;

public class AttractMode : MonoBehaviour
{

    /// <summary>
    /// Idle seconds, from 1 to 60, before the attract video fades in.
    /// </summary>
    [Range(1, 60)]
    public float displayAttractModeVideoCountdown = 30f;

    public PlayerInput playerInput;

    public VideoPlayer videoPlayer;

    public CanvasGroup attractModeCanvasGroup;
    
    /// <summary>
    /// Time.timeSinceLevelLoad at the last input; ResetTimer and the end-of-video branch in Update
    /// write it.
    /// </summary>
    private float _timeAtLastInput;

    private bool _initialized;
    
    [SerializeField]
    private bool _isShowingAttractMode;

    /// <summary>
    /// Enumerator of the current fade, kept so a new fade can stop it first.
    /// </summary>
    private IEnumerator _fadeCoroutine;
    
    private IEnumerator Start()
    {
        Destroy(gameObject);
        yield return null;
    }

    private void OnDisable()
    {
        if (_initialized)
        {
            playerInput.onActionTriggered -= ResetTimer;
        }
    }

    private void ResetTimer(InputAction.CallbackContext ctx)
    {
        _timeAtLastInput = Time.timeSinceLevelLoad;
    }

    private void Update()
    {
        // Example: with a countdown of 30 and the last input at 10 s, the attract mode starts once
        // timeSinceLevelLoad passes 40.
        if (Time.timeSinceLevelLoad - _timeAtLastInput > displayAttractModeVideoCountdown)
        {
            if (_isShowingAttractMode)
            {
                // The video stops one second before the clip ends. Resetting _timeAtLastInput then
                // makes the full countdown run again before the video returns.
                if (videoPlayer.clockTime > videoPlayer.clip.length - 1)
                {
                    StopAttractMode();
                    _timeAtLastInput = Time.timeSinceLevelLoad;
                    return;
                }
                else
                {
                    // Do nothing, attract mode is running
                    return;
                }
            }

            StartAttractMode();
        }
        else
        {
            // Input arrived within the countdown, so a visible attract screen is faded out.
            if (_isShowingAttractMode)
            {
                StopAttractMode();   
            }
        }
    }

    private void StartAttractMode()
    {
        // A fade still in progress is stopped so that two coroutines don't write the CanvasGroup
        // alpha at once.
        if (_fadeCoroutine != null && _fadeCoroutine.MoveNext())
        {
            StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = null;
        }
        
        _fadeCoroutine = FadeAttractScreen(true);
        StartCoroutine(_fadeCoroutine);
        _isShowingAttractMode = true;
    }

    private void StopAttractMode()
    {
        _isShowingAttractMode = false;

        if (_fadeCoroutine != null && _fadeCoroutine.MoveNext())
        {
            StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = null;
        }
        
        _fadeCoroutine = FadeAttractScreen(false);
        StartCoroutine(_fadeCoroutine);
    }

    /// <summary>
    /// A fade in takes 0.25 s and a fade out 0.125 s. Alpha is first forced to the start value, so
    /// a new fade always begins from a full 0 or 1.
    /// </summary>
    private IEnumerator FadeAttractScreen(bool fadeIn)
    {
        if (fadeIn) videoPlayer.Play();
        
        attractModeCanvasGroup.alpha = fadeIn ? 0 : 1;
        
        var fadeDuration = fadeIn ? 0.25f : 0.125f;
        var timer = 0f;
        
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            // With deltaTime 0.1, a fade in reads 0.4, then 0.8, then 1.2 clamped to 1.
            var normalizedTimer = Mathf.Clamp01(timer / fadeDuration);
            attractModeCanvasGroup.alpha = fadeIn ? normalizedTimer : 1f - normalizedTimer;
            yield return new WaitForEndOfFrame();
        }
        
        attractModeCanvasGroup.alpha = fadeIn ? 1 : 0;

        // After fading out, the video is paused and rewound to 0, so the next run starts from the
        // beginning.
        if (fadeIn == false)
        {
            videoPlayer.Pause();
            videoPlayer.time = 0d;
            
        }
    }
}
