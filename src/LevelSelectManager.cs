/*
 * Holds the level-select scene references and the chapter list. Each chapter pairs a scene to load
 * with its title, colour palette, and panel and scene object references.
 */
using System.Collections.Generic;

public class LevelSelectManager : UnityEngine.MonoBehaviour {
    public UnityEngine.RectTransform chapterPanelContainer;
    public UnityEngine.Transform chapterSceneContainer;
    public FMODUnity.StudioEventEmitter levelSelectBackgroundMusic;
    public ScrollRectSnap levelSelectScrollRectSnap;
    /// <summary>
    /// OptionsManager.UnlockAllLevels uses this list's count.
    /// </summary>
    [UnityEngine.Space(15)] public List<LevelSelectChapter> levelSelectChapters = new();

    [System.Serializable]
    public class LevelSelectChapter {
        public string name;
        public SceneReference sceneToLoad;
        [UnityEngine.Multiline(4)] public string chapterTitle = "Chapter Title\nThis can take\nup to three lines";
        public ColorPaletteScriptableObject chapterColorPalette;
        public UnityEngine.GameObject chapterPanelInstance;
        public UnityEngine.GameObject chapterSceneInstance;
    }
}
