using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static LevelScene;

/// <summary>
/// The host's part for the save tests: scenes that carry the managers every scene of the game holds
/// (camera with the scene transition, level manager, save data manager, event system), UI made in
/// code as the scripts look it up, and the language data that ships with the game.
/// </summary>
internal static class SaveScenes
{
    public static string ShippedLanguageFile => Path.Combine(AppContext.BaseDirectory, LocalizationManager.DefaultFileName);

    /// <summary>Terms the tests' own dialogs use, on top of the shipped ones (English only; other languages fall back).</summary>
    public const string TestTerms =
        "Save tests/Ask,What shall [[they/she/he]] be called?\n" +
        "Save tests/Placeholder,Type a name\n" +
        "Save tests/Validate,Call you {USER_VALUE}?\n" +
        "Save tests/NotAllowed,{USER_VALUE} is taken\n" +
        "Save tests/Excluded,Nobody\n" +
        "Save tests/Name2,Second name\n" +
        "Save tests/Order,\"{[PLAYER_DRINK]} & {[PLAYER_MEAL]}, {[PLAYER_AGE]}\"\n";

    /// <summary>Loads the language file that ships with the game, plus the tests' terms.</summary>
    public static void LoadTerms() => LocalizationManager.LoadLanguageData(File.ReadAllText(ShippedLanguageFile) + TestTerms);

    public static T Ui<T>(string name, Transform parent, float width = 100f) where T : Component
    {
        GameObject go = Inactive(name, parent);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, 40f);
        var component = go.AddComponent<T>();
        go.SetActive(true);
        return component;
    }

    /// <summary>Registers a scene with the managers and its own objects, built inactive and then activated.</summary>
    public static void Register(string path, Action<List<GameObject>> build = null)
        => SceneManager.Register(path, () =>
        {
            var roots = new List<GameObject>();
            GameObject camera = Inactive("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<SceneTransitionManager>().PinholeMaterial = new Material(Shader.Find("Hidden/Pinhole"));
            GameObject level = Inactive("Level Manager");
            level.AddComponent<LevelManager>().loadAnimation = Inactive("Load Animation", level.transform);
            roots.Add(camera);
            roots.Add(level);
            roots.Add(Inactive("Save Data Manager"));
            roots[2].AddComponent<SaveDataManager>();
            roots.Add(Inactive("Event System"));
            roots[3].AddComponent<EventSystem>();
            build?.Invoke(roots);
            foreach (GameObject root in roots) root.SetActive(true);
        });

    public static void Load(string path, Action<List<GameObject>> build = null)
    {
        Register(path, build);
        SceneManager.LoadScene(path);
        Host.Step();
    }

    /// <summary>
    /// Runs frames until the game's LevelManager has loaded the scene at path (again, when it is
    /// the active one already) and finished loading.
    /// </summary>
    public static bool Reached(string path)
    {
        bool loaded = false;
        void OnLoaded(Scene scene, LoadSceneMode mode) => loaded |= scene.path == path;
        SceneManager.sceneLoaded += OnLoaded;
        bool reached = Host.RunUntil(() => loaded && !LevelManager.Instance.IsLoading(), 600);
        SceneManager.sceneLoaded -= OnLoaded;
        return reached;
    }

    /// <summary>Simulates quitting without a save on destroy and starting a new process: a new engine and PlayerPrefs read from the file.</summary>
    public static SaveDataManager Reopen()
    {
        SaveDataManager.Instance = null;
        Host.Reset();
        PlayerPrefs.Reload();
        return new GameObject("Save Data Manager").AddComponent<SaveDataManager>();
    }

    public static TMP_Dropdown Dropdown(string name, Transform parent, params string[] options)
    {
        var dropdown = Ui<TMP_Dropdown>(name, parent);
        dropdown.AddOptions(new List<string>(options));
        return dropdown;
    }

    public static Button Button(string name, Transform parent) => Ui<Button>(name, parent);

    public static CanvasGroup Group(string name, Transform parent, float alpha)
    {
        var group = Ui<CanvasGroup>(name, parent);
        group.alpha = alpha;
        return group;
    }

    public static TMP_Text Text(string name, Transform parent, string text = "")
    {
        var component = Ui<TextMeshProUGUI>(name, parent, 400f);
        component.text = text;
        return component;
    }
}
