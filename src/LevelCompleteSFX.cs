using UnityEngine;

[RequireComponent(typeof(FMODUnity.StudioEventEmitter))]
public class LevelCompleteSFX : MonoBehaviour
{
    [HideInInspector]
    public FMODUnity.StudioEventEmitter eventEmitter;

    /// <summary>
    /// Only the first instance registers; a later duplicate stays in the scene with no eventEmitter
    /// assigned.
    /// </summary>
    public static LevelCompleteSFX Instance;

    // On level loaded, do the following.
    private void Awake()
    {
        // If there is an instance already created, then another one has been placed in the scene erroneously.
        // Only one EndOfLevelSFX effect should be in the scene at a given time.
        if (Instance != null)
        {
            Debug.LogError("There are multiple end of level SFX components in the scene, this is not intended");
            return;
        }

        Instance = this;
        eventEmitter = GetComponent<FMODUnity.StudioEventEmitter>();
    }
}
