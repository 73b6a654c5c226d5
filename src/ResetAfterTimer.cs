using System.Collections;
using UnityEngine;

/// <summary>
/// Shows an idle prompt after displayMessageCountdown seconds without player input, and hides it
/// again once input resumes.
/// </summary>
public class ResetAfterTimer : MonoBehaviour
{
    // Script cache for quick access to the reset demo method.
    public PauseMenu pauseMenu;
    // The amount of time to wait before displaying the message to the user.
    [Range(1, 60)]
    public float displayMessageCountdown = 30;
    // Animator to display message on user idle.
    public Animator animator;

    // Timer caches for resetting.
    private float _timeAtLastInput;
    /// <summary>
    /// Tracks the prompt's current state so the snapshot and Animator are changed once per
    /// transition, not every frame.
    /// </summary>
    private bool _animBool;
    private bool _initialized;

    // Destroy this GameObject.
    private IEnumerator Start()
    {
        // Destroy this GameObject.
        Destroy(gameObject);
        yield return null;
    }

    private void OnDisable()
    {
        if (_initialized)
        {
            InputManager.Instance.playerInput.onActionTriggered -= ResetTimer;
        }
    }

    // On any player input, reset the timeout counter.
    private void ResetTimer(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
    {
        _timeAtLastInput = Time.timeSinceLevelLoad;
    }

    // Check how long that last user input was, and if the timer has elapsed, start the animation.
    private void Update()
    {
        // With a countdown of 30, input at 10 s shows the prompt after 40 s.
        if (Time.timeSinceLevelLoad - _timeAtLastInput > displayMessageCountdown)
        {
            if (_animBool) { return; }
            pauseMenu.snapshotEmitter.Play();
            animator.SetBool("Display Canvas", true);
            _animBool = true;
        }
        else
        {
            if (!_animBool) { return; }
            pauseMenu.snapshotEmitter.Stop();
            animator.SetBool("Display Canvas", false);
            _animBool = false;
        }
    }

    // Run the reset method in the pause menu script through this one method.
    public void ResetDemo()
    {
        // Delegates to PauseMenu so a prompt button can return to the start screen.
        pauseMenu.ReturnToStartScreen();
    }
}
