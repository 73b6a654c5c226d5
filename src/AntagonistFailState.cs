/*
 * Each frame, checks the distance between this antagonist and the player's tile, and ends the
 * level when the player stays close too long or gets very close. Inside failStateRange a timer
 * builds up and particles play at the player's tile. Inside oneHitFailStateRange, or once the
 * timer passes failStateTimer, the fail state starts a pinhole fade centred above the player and
 * reloads the active scene after the fade. Leaving the range resets the timer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AntagonistFailState : MonoBehaviour
{
    public MirrorAntagonist mirrorAntagonistComponent;
    public float failStateTimer = 3f;
    public float failStateRange = 1.5f;
    public float oneHitFailStateRange = 0.5f;
    public float reloadLevelFadeTime = 1.5f;
    public ParticleSystem closeToTargetParticles;
    
    /// <summary>
    /// Seconds spent continuously within failStateRange. It is zeroed whenever the player is out of
    /// range.
    /// </summary>
    private float _failStateTimerInternal;
    /// <summary>
    /// Set once on failure, so Update stops checking and the reload is scheduled only one time.
    /// </summary>
    private bool _failStateTriggered;

    private void Start()
    {
        // Unparented so the particles can be placed on the player's tile without following the
        // antagonist.
        closeToTargetParticles.transform.SetParent(null);
    }

    void Update()
    {
        if (!mirrorAntagonistComponent.initialized || _failStateTriggered || !InputManager.Instance.AllowInteract)
        {
            return;
        }
        
        CheckPlayerDistanceFromAntagonist();
    }

    private void CheckPlayerDistanceFromAntagonist()
    {
        var position = transform.position;
        var gizmoColor = Color.green;

        var distanceFromPlayerCharacter = Vector3.Distance(mirrorAntagonistComponent.playerTile.tileTransform.position, position);
        
        // if the antagonist is close to the player character, start a timer
        if (distanceFromPlayerCharacter < failStateRange)
        {
            AntagonistCloseToPlayer();
            gizmoColor = Color.red;

            if (distanceFromPlayerCharacter < oneHitFailStateRange)
            {
                TriggerFailState();
            }
            else
            {
                // With the default 3 s timer, staying between 0.5 and 1.5 units away for about 3 s
                // triggers failure.
                if (_failStateTimerInternal < failStateTimer)
                {
                    _failStateTimerInternal += Time.deltaTime;
                }
                else
                {
                    TriggerFailState();
                }
            }
        }
        else
        {
            AntagonistFarFromPlayer();
        }
    }

    /// <summary>
    /// Resets the fail state timer if the player escapes the mirror antagonist.
    /// </summary>
    private void AntagonistFarFromPlayer()
    {
        _failStateTimerInternal = 0f;
        closeToTargetParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    /// <summary>
    /// Sets the position of the close to target particles to the player character tile's position and makes sure they are playing.
    /// </summary>
    private void AntagonistCloseToPlayer()
    {
        closeToTargetParticles.transform.position = mirrorAntagonistComponent.playerTile.tileTransform.position;

        if (!closeToTargetParticles.isPlaying)
        {
            closeToTargetParticles.Play();
        }
    }
    
    private void TriggerFailState()
    {
        _failStateTriggered = true;
        // Blocking input also makes Update return early from now on.
        InputManager.Instance.AllowInteract = false;

        // The fade is 0.1 s shorter than the reload delay, so it completes before ReloadLevel runs
        // at reloadLevelFadeTime.
        SceneTransitionManager.Instance.fadeTime = reloadLevelFadeTime - 0.1f;
        SceneTransitionManager.Instance.SetPinholeCentre(mirrorAntagonistComponent.playerTile.tileTransform.position + Vector3.up * 1.5f);
        SceneTransitionManager.Instance.ToggleFade(false);
        
        Invoke(nameof(ReloadLevel), reloadLevelFadeTime);
    }

    void ReloadLevel()
    {
        LevelManager.Instance.LoadScene(SceneManager.GetActiveScene().name, true);
    }
}
