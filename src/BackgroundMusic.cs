using UnityEngine;

/// <summary>
/// Persistent music player; the first instance survives scene loads and later copies destroy
/// themselves.
/// </summary>
[RequireComponent(typeof(FMODUnity.StudioEventEmitter))]
public class BackgroundMusic : MonoBehaviour
{
    public static BackgroundMusic Instance;

    // A cache of the selected studio parameter.
    private string _selectedParameter = "-1";

    private FMODUnity.StudioEventEmitter _eventEmitter;

    // On level loaded, do the following.
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // DontDestroyOnLoad only works on root GameObjects, so detach from any parent first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        _eventEmitter = GetComponent<FMODUnity.StudioEventEmitter>();
        _eventEmitter.Play();
    }

    // On demand, stop playing the background music and destroy this GameObject.
    public void StopBackgroundMusic()
    {
        _eventEmitter.Stop();
        // Clearing Instance before destroying lets the next scene's BackgroundMusic become the
        // singleton instead of destroying itself.
        Instance = null;
        Destroy(gameObject);
    }

    // Swap the selected parameter with another. Used in the Level Designer.
    public void SetSelectedParameterName(string param)
    {
        _selectedParameter = param;
    }

    // Set the value of the selected parameter of the currently playing background music. Used in the Level Designer.
    public void SetParameter(float newValue)
    {
        _eventEmitter.SetParameter(_selectedParameter, newValue);
    }

    // This is used by the AnimateFmodParameter script (situated on the Content parent at runtime), so that
    // selecting this event emitter is optional; the script will automatically use this if the user doesn't set one.
    public FMODUnity.StudioEventEmitter GetBackgroundMusicEventEmitter()
    {
        return _eventEmitter;
    }
}
