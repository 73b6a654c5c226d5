/*
 * Holds one chapter's display data and target scene. LoadChapter starts a coroutine that saves
 * Time.time under a per-chapter key, calls ToggleFade(false), waits for the transition manager's
 * fadeTime and then loads the scene by its path.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ChapterElement : MonoBehaviour
{
    public int chapterNumber;
    public TMP_Text chapterNumberContainer;

    [Multiline(4)]
    public string chapterTitle = "Chapter title\nthis can take\nup to 3 lines";
    public TMP_Text chapterTitleContainer;

    public ColorPaletteScriptableObject chapterColorPalette;

    public GameObject chapterSceneObject;
    public SceneReference sceneToLoad;

    public void LoadChapter()
    {
        // Started by name, so the same string can be passed to StopCoroutine.
        StartCoroutine(nameof(LoadScene));
    }

    private IEnumerator LoadScene()
    {
        // store level starting time
        var startTime = Time.time;
        // Chapter 3 gives "SceneData_Chapter_3_StartTime".
        var chapterSaveDataStartString =
            "SceneData_Chapter_" + chapterNumber.ToString() + "_StartTime";
        var saveDataManager = SaveDataManager.Instance;
        saveDataManager.AddValue(chapterSaveDataStartString, startTime, false);

        SceneTransitionManager.Instance.ToggleFade(false);
        yield return new WaitForSeconds(SceneTransitionManager.Instance.fadeTime);
        LevelManager.Instance.LoadScene(sceneToLoad.ScenePath, true);
    }
}
