/// <summary>
/// Persistent singleton that loads scenes asynchronously. LoadScene disables input, saves the
/// blackboard and shows a loading animation. It then polls every 100 ms until loading reaches 0.9,
/// activates the scene, hides the animation and restores input.
/// </summary>
public class LevelManager : UnityEngine.MonoBehaviour {
    public static LevelManager Instance;
    public UnityEngine.GameObject loadAnimation;
    bool _isLoadingLevel;

    void Awake() {
        if (Instance == null) {
            Instance = this;
            // Detached from its parent because DontDestroyOnLoad only applies to root objects.
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
        }
        else {
            // A later duplicate destroys itself, keeping the first instance.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Loads the scene passed in by name
    /// </summary>
    public async void LoadScene(string sceneToLoad, bool disableLoadAnimationAutomatically = true) {
        _isLoadingLevel = true;
        if (InputManager.Instance != null)
            InputManager.Instance.AllowInteract = false;

        UnityEngine.AsyncOperation loadOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneToLoad);
        // With activation held back, Unity stops progress at 0.9, which is why the loop below
        // waits for that value rather than 1.
        loadOperation.allowSceneActivation = false;
        SaveDataManager.Instance.AddBlackboardToSaveData();
        loadAnimation.SetActive(true);

        do {
            await System.Threading.Tasks.Task.Delay(100);
        } while (loadOperation.progress < 0.9f);

        loadOperation.allowSceneActivation = true;
        loadAnimation.SetActive(false);
        if (InputManager.Instance != null)
            InputManager.Instance.AllowInteract = true;
        _isLoadingLevel = false;
    }

    public bool IsLoading() {
        return _isLoadingLevel;
    }
}
