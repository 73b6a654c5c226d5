/*
 * Moves a character toward the nearest player tile. It runs each frame once Init has collected the
 * player tiles, while interaction is allowed and the tiles are not settled. Inside
 * particleSpawnRange it plays particles at the target. Inside failStateRange it accumulates time,
 * and after failStateTimer it disables input, starts a pinhole fade centred above the target, and
 * reloads the active scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HomingAntagonist : MonoBehaviour
{
    [Help("Move the transform assigned to the Character Transform parameter to the location you want the character to appear from.", MessageType.Info)]
    public Transform characterTransform;
    public ParticleSystem closeToTargetParticles;
    
    /// <summary>
    /// Written each frame by GetClosestTargetTile; the starting value of 1000 only matters before
    /// the first search.
    /// </summary>
    public float distanceFromClosestTarget = 1000f;
    public float speed = 1f;
    public float particleSpawnRange = 1.5f;
    public float failStateRange = 0.75f;
    public float failStateTimer = 0.25f;
    public float reloadLevelFadeTime = 1.5f;
    
    private readonly List<PlayerTile> _targetTiles = new List<PlayerTile>();
    private bool _initialized;
    private bool _failStateTriggered;
    private float _failStateTimerInternal;

    private void Start()
    {
        // Waits 1 s so the tile manager's tile list can be filled before the player tiles are
        // collected.
        Invoke("Init", 1f);
    }

    private void Init()
    {
        foreach (var tile in TileManager.Instance.allTiles.OfType<PlayerTile>())
        {
            _targetTiles.Add(tile);
        }
        
        Debug.LogFormat("There are {0} player tiles", _targetTiles.Count);
        
        _initialized = true;
    }
    
    private void Update()
    {
        // Movement, particles and the fail timer all pause while the tiles are settled,
        // interaction is off, or the fail state has already fired.
        if (!_initialized || _failStateTriggered || !InputManager.Instance.AllowInteract || TileManager.Instance.TilesAreSettled)
            return;
        
        var closestTarget = GetClosestTargetTile();

        var targetDirection = closestTarget.transform.position - characterTransform.position;
        targetDirection.Normalize();
        characterTransform.Translate(targetDirection * (speed * Time.deltaTime));

        if (distanceFromClosestTarget < particleSpawnRange)
        {
            AntagonistCloseToTarget(closestTarget);
            
            // The timer is only reset beyond particleSpawnRange, so time spent inside
            // failStateRange keeps counting while the character is between the two ranges.
            if (distanceFromClosestTarget < failStateRange)
            {
                // With failStateTimer 0.25 at 60 fps, the fail state fires after about 16 frames
                // inside the range.
                if (_failStateTimerInternal >= failStateTimer)
                {
                    TriggerFailState(closestTarget);
                }
                else _failStateTimerInternal += Time.deltaTime;
            }
        }
        else AntagonistTooFarFromTarget();
    }

    private void TriggerFailState(Tile target)
    {
        _failStateTriggered = true;
        InputManager.Instance.AllowInteract = false;
        // Makes the fade end 0.1 s before ReloadLevel is invoked.
        SceneTransitionManager.Instance.fadeTime = reloadLevelFadeTime - 0.1f;
        SceneTransitionManager.Instance.SetPinholeCentre(target.transform.position + Vector3.up * 1.5f);
        SceneTransitionManager.Instance.ToggleFade(false);
        Invoke(nameof(ReloadLevel), reloadLevelFadeTime);
    }
    
    private void ReloadLevel()
    {
        LevelManager.Instance.LoadScene(SceneManager.GetActiveScene().name, true);
    }

    private void AntagonistCloseToTarget(Tile target)
    {
        closeToTargetParticles.transform.position = target.transform.position;
        
        if(!closeToTargetParticles.isPlaying)
            closeToTargetParticles.Play();
    }

    private void AntagonistTooFarFromTarget()
    {
        _failStateTimerInternal = 0;
        closeToTargetParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }
    
    private Tile GetClosestTargetTile()
    {
        float closestDistance = float.MaxValue; 
        Tile closestTile = null;

        foreach (var tile in _targetTiles) 
        {
            var distance = Vector3.Distance(characterTransform.position, tile.transform.position); 
            // Because equal distances pass this check, the later tile in the list wins ties.
            if (distance > closestDistance) continue;
            closestDistance = distance;
            closestTile = tile;
        }

        distanceFromClosestTarget = closestDistance;
        return closestTile;
    }
}
