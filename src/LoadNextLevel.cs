using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadNextLevel : MonoBehaviour {
    public bool loadNextLevelInBuildSettings = false;
    public SceneReference levelToLoad;

    public void FadeAndLoadNextLevel(bool overridePlayerMidpoint = false) {
        SceneTransitionManager.Instance.ToggleFade(overridePlayerMidpoint);
        // The scene load waits fadeTime seconds so the fade started above finishes first.
        Invoke(nameof(LoadSceneImmediately), SceneTransitionManager.Instance.fadeTime);
    }

    /// <summary> Immediately loads the level.Be sure to call this only after ToggleFade()! </summary>
    public void LoadSceneImmediately() {
        // With the flag set, the scene after the active one in the build settings is loaded instead
        // of levelToLoad.
        LevelManager.Instance.LoadScene(loadNextLevelInBuildSettings
            ? SceneUtility.GetScenePathByBuildIndex(SceneManager.GetActiveScene().buildIndex + 1)
            : levelToLoad, true);
    }
}
