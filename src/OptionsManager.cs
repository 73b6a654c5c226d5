/// <summary>
/// Options-screen actions. On start it clears chapter-specific save data; it also offers clearing
/// all save data, adding a debug key, and unlocking every chapter by saving the chapter count as
/// last completed and reloading the scene.
/// </summary>
public class OptionsManager : UnityEngine.MonoBehaviour {
    const string CHAPTER_COMPLETE_SAVEDATA_KEY = "LastNewChapterCompleted";

    void Start() {
        SaveDataManager.Instance.ClearChapterSpecificSaveData();
    }

    public void ClearSaveData() {
        SaveDataManager.Instance.ClearSaveData();
    }

    public void DebugAddKey() {
        SaveDataManager.Instance.AddValue("Key", 1);
    }

    public void UnlockAllLevels() {
        SaveDataManager.Instance.AddValue(CHAPTER_COMPLETE_SAVEDATA_KEY,
            FindObjectOfType<LevelSelectManager>().levelSelectChapters.Count,
            false);
        LevelManager.Instance.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
