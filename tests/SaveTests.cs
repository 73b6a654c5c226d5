/*
 * Drives SaveDataManager, and the components that read or write it, through scenes registered by
 * SaveScenes, checking stored values, change events and what survives a simulated restart. Tests
 * either make a bare manager with Make or load Room so the scene's own manager becomes
 * SaveDataManager.Instance. Reopen, or the same steps written out, stands in for a new process
 * reading PlayerPrefs back. UI for the one-value dialog, the opening form and character creation
 * is built in code inside the scene's build callback and wired to the component's handlers. Tests
 * then drive it by setting values and calling OnSubmit, with Host.Step, Run or RunFor letting
 * frame-based work finish, and most end by checking that Host.Errors stayed empty.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SaveScenes;

/// <summary>The save store and what rests on it: settings, localisation, scene records, conditions, chapters and the player's data entry.</summary>
public class SaveTests : EngineTest
{
    /// <summary>
    /// Scene paths these tests register and load; Next is only ever a target that other scenes
    /// load.
    /// </summary>
    private const string Room = "Assets/Scenes/Room.unity";
    private const string Next = "Assets/Scenes/Next.unity";

    // ---- 1. the save store ----

    [Fact]
    public void AddValueStoresEachTypeAndReportsNewAndOldValues()
    {
        var save = Make<SaveDataManager>();
        var seen = new List<string>();
        // Each handler records key, new value and old value, and an absent old value prints as
        // empty, which is how the expected list tells a first write from a later one.
        save.OnStringChanged += (k, n, o) => seen.Add($"{k}:{n}:{o}");
        save.OnIntChanged += (k, n, o) => seen.Add($"{k}:{n}:{o}");
        save.OnFloatChanged += (k, n, o) => seen.Add($"{k}:{n}:{o}");
        save.OnBoolChanged += (k, n, o) => seen.Add($"{k}:{n}:{o}");
        Assert.Null(save.CheckSavedString("Name"));
        Assert.Null(save.CheckSavedInt("Keys"));

        save.AddValue("Name", "a");
        // The third argument true makes a write additive; the events below show it reporting the
        // amount added, not the total.
        save.AddValue("Name", "b", true);
        save.AddValue("Name", "ba");
        save.AddValue("Keys", 4);
        save.AddValue("Keys", 1, true);
        save.AddValue("Time", 3f);
        save.AddValue("Time", 2f, true);
        save.AddValue("Door", true);
        save.AddValue("Door", true);

        // Keys goes 4, then +1 to a stored 5, while its event carries 1 with old value 4; Time
        // likewise 3 + 2 = 5. Name, written three times, is expected to raise only two events,
        // while a repeated bool write still raises one.
        Assert.Equal(new[] { "Name:a:", "Name:b:a", "Keys:4:", "Keys:1:4", "Time:3:", "Time:2:3", "Door:True:", "Door:True:True" }, seen);
        Assert.Equal("ba", save.CheckSavedString("Name"));
        Assert.Equal(5, save.CheckSavedInt("Keys"));
        Assert.Equal(5f, save.CheckSavedFloat("Time"));
        Assert.True(save.CheckSavedBool("Door"));
        // A key stored as an int reads as null through the float getter, so the getters do not
        // convert between types.
        Assert.Null(save.CheckSavedFloat("Keys"));
    }

    [Fact]
    public void ANewSaveDataManagerInANewProcessLoadsEveryWriteBack()
    {
        var save = Make<SaveDataManager>();
        // Written and merged with AddBlackboardToSaveData before the other writes, so this key
        // reaches the store by a different path from the rest.
        save.AddValue("SceneData_Moved", 1);
        save.AddBlackboardToSaveData();
        save.AddValue("Name", "Robin");
        save.AddValue("Carrots", 3);
        save.AddValue("Seconds", 2.5f);
        save.AddValue("Door", true);
        // Door is written true, then false, and the reopened store must hold the last write.
        save.AddValue("Door", false);

        // Every read after this point comes from PlayerPrefs, since the reopened manager is a new
        // object.
        var loaded = Reopen();

        Assert.NotSame(save, loaded);
        Assert.Equal("Robin", loaded.CheckSavedString("Name"));
        Assert.Equal(3, loaded.CheckSavedInt("Carrots"));
        Assert.Equal(2.5f, loaded.CheckSavedFloat("Seconds"));
        Assert.False(loaded.CheckSavedBool("Door"));
        // Types survive the round trip: an int and a float key still miss through the other type's
        // getter.
        Assert.Null(loaded.CheckSavedFloat("Carrots"));
        Assert.Null(loaded.CheckSavedString("Seconds"));
        // The merged value came back in the saved data, not in the blackboard.
        Assert.Equal(new[] { "SceneData_Moved" }, loaded.GetAllDataEntriesContaining("Moved"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheClearsRemoveTheirOwnEntries()
    {
        Load(Room);
        var save = SaveDataManager.Instance;
        // A key made of CurrentSceneDataString plus a tile coordinate is the scene-specific form
        // that ClearSceneSpecificData must remove.
        string tileKey = save.CurrentSceneDataString() + "(1, 1)_Carrot";
        save.AddValue("Key", 2);
        save.AddValue("Carrots", 1);
        save.AddValue("SceneData_Chapter_1_StartTime", 4f);
        save.AddValue(tileKey, true);

        // Before the merge the chapter clear leaves the chapter start time in place; only after
        // AddBlackboardToSaveData does the second chapter clear remove it and reset Key to 0
        // rather than null.
        save.ClearChapterSpecificSaveData();
        Assert.Equal(4f, save.CheckSavedFloat("SceneData_Chapter_1_StartTime"));
        save.AddBlackboardToSaveData();
        // With an empty argument the tile key must still go, while the chapter start time, though
        // also SceneData_, stays.
        save.ClearSceneSpecificData("");
        Assert.Null(save.CheckSavedBool(tileKey));
        Assert.Equal(4f, save.CheckSavedFloat("SceneData_Chapter_1_StartTime"));
        save.ClearChapterSpecificSaveData();
        Assert.Null(save.CheckSavedFloat("SceneData_Chapter_1_StartTime"));
        Assert.Equal(0, save.CheckSavedInt("Key"));

        // Carrots was merged as 1; this later 5 is then undone by ClearBlackboard, which brings
        // reads back to the merged 1.
        save.AddValue("Carrots", 5);
        save.ClearBlackboard();
        Assert.Equal(1, save.CheckSavedInt("Carrots"));
        // Room must have been loaded again after the clears, which Reached waits for.
        Assert.True(Reached(Room));

        // ClearSaveData empties the store, deletes the SaveData PlayerPrefs key and reloads Room,
        // while the manager instance stays the same.
        save.ClearSaveData();
        Assert.Null(save.CheckSavedInt("Carrots"));
        Assert.False(PlayerPrefs.HasKey("SaveData"));
        Assert.True(Reached(Room));
        Assert.Same(save, SaveDataManager.Instance);
        Assert.Empty(Host.Errors);
    }

    // ---- 2. settings at start ----

    [Fact]
    public void SavedOptionsAreAppliedWhenTheSaveLoads()
    {
        LoadTerms();
        var save = Make<SaveDataManager>();
        save.AddValue("Options_SFX", 0.3f);
        save.AddValue("Options_Music", 0.6f);
        save.AddValue("Options_Language", 2);
        save.AddValue("Options_Dither", 1f);
        // Dither is zeroed first, so the assertion can only pass if loading the save writes it.
        Shader.SetGlobalFloat("DitherStrength", 0f);

        Reopen();

        foreach (string bus in new[] { "bus:/Ambient", "bus:/SFX", "bus:/UI", "bus:/Music" })
        {
            // The saved SFX volume goes to the Ambient, SFX and UI buses alike; Music keeps its
            // own value.
            RuntimeManager.GetBus(bus).getVolume(out float volume);
            Assert.Equal(bus == "bus:/Music" ? 0.6f : 0.3f, volume);
        }
        // Language index 2 is expected to select German, and a saved dither of 1 to give a shader
        // strength of 0.4.
        Assert.Equal("German", LocalizationManager.CurrentLanguage);
        Assert.Equal(0.4f, Shader.GetGlobalFloat("DitherStrength"));
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(0, 0f, "English", 0f)]
    [InlineData(3, 2f, "Portuguese (Brazil)", 0.7f)]
    [InlineData(4, 3f, "Spanish", 1f)]
    [InlineData(9, 8f, "French", 1f)]
    [InlineData(null, null, "English", 1f)]
    public void LanguageAndDitherOptionsMapToTheirSettings(int? language, float? dither, string expectedLanguage, float expectedDither)
    {
        LoadTerms();
        var save = Make<SaveDataManager>();
        save.AddValue("Options_SFX", 1f);
        if (language != null) save.AddValue("Options_Language", language.Value);
        if (dither != null) save.AddValue("Options_Dither", dither.Value);
        // Reopen written out by hand so the language can be set to French and the dither to -1
        // between the reset and the new manager; each expected value then can only come from the
        // save.
        SaveDataManager.Instance = null;
        Host.Reset();
        PlayerPrefs.Reload();
        LocalizationManager.CurrentLanguage = "French";
        Shader.SetGlobalFloat("DitherStrength", -1f);

        // Expected mapping from the data: dither 0 → 0, 1 → 0.4, 2 → 0.7, 3 and above → 1, unset →
        // 1. Language 0 gives English, 3 Portuguese (Brazil), 4 Spanish; 9 leaves the French set
        // just above, and unset gives English.
        Make<SaveDataManager>();

        Assert.Equal(expectedLanguage, LocalizationManager.CurrentLanguage);
        Assert.Equal(expectedDither, Shader.GetGlobalFloat("DitherStrength"));
    }

    // ---- 3. localisation ----

    [Fact]
    public void TermsComeFromTheShippedLanguageFileWithPlayerParametersFilled()
    {
        LoadTerms();
        var save = Make<SaveDataManager>();
        // The term InteractableInterfaceElement.fallbackCharacterName starts with.
        LocalizedString characterName = "{[PLAYER_NAME]}";

        var names = new List<string>();
        // Each language must be selectable and must translate the same term from the shipped file.
        foreach (string language in new[] { "English", "French", "German", "Portuguese (Brazil)", "Spanish" })
        {
            LocalizationManager.CurrentLanguage = language;
            Assert.Equal(language, LocalizationManager.CurrentLanguage);
            names.Add(LocalizationManager.GetTranslation("Player defined parameters/PlayerDefined_DefaultNickname_1"));
        }
        Assert.Equal(new[] { "Nickname", "Surnom", "Spitzname", "Apelido", "Apodo" }, names);

        // Spanish was the last language chosen in the loop, so with no PLAYER_NAME saved the term
        // resolves to the Spanish text.
        Assert.Equal("Nombre", characterName.ToString());
        save.AddValue("PLAYER_NAME", "Robin");
        save.AddValue("PLAYER_MEAL", "Sopa");
        // The same LocalizedString now yields the saved name, so the parameter is read each time
        // it is converted.
        Assert.Equal("Robin", (string)characterName);
        // PLAYER_MEAL comes from the save, while PLAYER_DRINK and PLAYER_AGE, not saved here,
        // still come out as Bebida and 12.
        Assert.Equal("Bebida & Sopa, 12", new LocalizedString { mTerm = "Save tests/Order" }.ToString());
        save.AddValue("PLAYER_SEASON", 2);
        // An int value comes back from GetParameterValue in its string form.
        Assert.Equal("2", save.GetParameterValue("PLAYER_SEASON"));
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(null, PlayerTile.Pronoun.TheyThem)]
    [InlineData(0, PlayerTile.Pronoun.TheyThem)]
    [InlineData(1, PlayerTile.Pronoun.SheHer)]
    [InlineData(2, PlayerTile.Pronoun.HeHim)]
    [InlineData(5, PlayerTile.Pronoun.TheyThem)]
    public void SavedPronounMapsToAPronoun(int? saved, PlayerTile.Pronoun expected)
    {
        var save = Make<SaveDataManager>();
        if (saved != null) save.AddValue("PLAYER_PRONOUN", saved.Value);

        // Unset, 0 and the out-of-range 5 all give TheyThem; only 1 and 2 give the other pronouns.
        Assert.Equal(expected, save.RetrievePlayerDefinedPronouns());
    }

    // ---- 4. scene records ----

    [Fact]
    public void ARecordedValueRunsItsEventsAgainOnTheNextLoadOfTheScene()
    {
        int fired = 0;
        // A map given inline as csv rows instead of through Map.
        string map = "<map width=\"5\" height=\"4\">\n <layer>\n  <data encoding=\"csv\">\n2,2,2,2,2,\n2,1,3,7,2,\n2,0,1,1,2,\n2,2,2,2,2\n</data>\n </layer>\n</map>";
        var scene = LevelScene.Load(map, s =>
        {
            GameObject carrot = LevelScene.Inactive("Carrot");
            carrot.AddComponent<Tile>();
            // The bespoke tile carries a RecordDataValue that adds to Carrots, and the listener
            // counts how often its events run.
            var record = carrot.AddComponent<RecordDataValue>();
            record.blackboardKey = "Carrots";
            record.additive = true;
            record.eventsToTriggerWhenValueAdded.AddListener(() => fired++);
            s.Bespoke.bespokeTile1 = Host.MakePrefab(carrot.GetComponent<Tile>());
        });
        Host.Step();
        var save = SaveDataManager.Instance;
        save.AddValue("Carrots", 2);
        // A direct AddValue does not run the record's events; only the record's own call below
        // does.
        Assert.Equal(0, fired);

        // Adding 1 through the tile at (3, 2) runs its events once and sums additively to 3. It
        // also flags the tile under a SceneData_ key built from the scene path and the tile's
        // coordinates.
        scene.TileAt(3, 2).GetComponent<RecordDataValue>().AddValueToBlackboard(1);

        Assert.Equal(1, fired);
        Assert.Equal(3, save.CheckSavedInt("Carrots"));
        Assert.True(save.CheckSavedBool($"SceneData_{LevelScene.ScenePath}(3, 2)_Carrots"));

        // Reloading the same scene must run the events again for the flagged tile and mark it
        // triggered, yet Carrots stays 3, so the replay does not add the value twice.
        LevelManager.Instance.LoadScene(LevelScene.ScenePath);
        Assert.True(Host.RunUntil(() => !LevelManager.Instance.IsLoading() && scene.LoadLevel.AreTilesLoaded()));
        // One more frame after the tiles report loaded before the count is read.
        Host.Step();
        Assert.Equal(2, fired);
        Assert.True(scene.TileAt(3, 2).GetComponent<RecordDataValue>().hasBeenTriggered);
        Assert.Equal(3, save.CheckSavedInt("Carrots"));
        Assert.Empty(Host.Errors);
    }

    // ---- 5. conditions ----

    [Fact]
    public void ConditionsRunTheirEventsAtStartWhenTheSavedValueMatches()
    {
        int fired = 0;
        Load(Room, roots =>
        {
            GameObject go = LevelScene.Inactive("Gate");
            var check = go.AddComponent<ExecuteEventsBasedOnSaveData>();
            check.saveDataStringToCheck = "Carrots";
            check.dataType = ExecuteEventsBasedOnSaveData.DataType._int;
            check.comparisonType = ExecuteEventsBasedOnSaveData.ComparisonType.GreaterOrEqual;
            check.intToCompareTo = 3;
            check.eventsToExecute.AddListener(() => fired++);
            roots.Add(go);
        });
        // The gate is built before Carrots is saved, so its check at start does not fire.
        Assert.Equal(0, fired);
        SaveDataManager.Instance.AddValue("Carrots", 3);

        // Room is loaded again and rebuilds the gate, now seeing the saved 3, which meets
        // GreaterOrEqual 3; two frames let the check run.
        SceneManager.LoadScene(Room);
        Host.Run(2);

        Assert.Equal(1, fired);
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._int, ExecuteEventsBasedOnSaveData.ComparisonType.Less, 2, true)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._int, ExecuteEventsBasedOnSaveData.ComparisonType.Greater, 3, false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._int, ExecuteEventsBasedOnSaveData.ComparisonType.LessOrEqual, 3, true)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._int, ExecuteEventsBasedOnSaveData.ComparisonType.NotEqual, 3, false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._int, ExecuteEventsBasedOnSaveData.ComparisonType.IsNull, 3, false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._float, ExecuteEventsBasedOnSaveData.ComparisonType.Equal, 1.5f, true)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._float, ExecuteEventsBasedOnSaveData.ComparisonType.GreaterOrEqual, 1.25f, false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._float, ExecuteEventsBasedOnSaveData.ComparisonType.Greater, 2f, true)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._bool, ExecuteEventsBasedOnSaveData.ComparisonType.Equal, true, true)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._bool, ExecuteEventsBasedOnSaveData.ComparisonType.NotEqual, true, false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._bool, ExecuteEventsBasedOnSaveData.ComparisonType.Greater, true, false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._string, ExecuteEventsBasedOnSaveData.ComparisonType.NotEqual, "no", true)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._string, ExecuteEventsBasedOnSaveData.ComparisonType.Equal, "no", false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._string, ExecuteEventsBasedOnSaveData.ComparisonType.Less, "yes", false)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._string, ExecuteEventsBasedOnSaveData.ComparisonType.IsNull, null, true)]
    [InlineData(ExecuteEventsBasedOnSaveData.DataType._float, ExecuteEventsBasedOnSaveData.ComparisonType.Equal, null, false)]
    public void ConditionsCompareTheSavedValueAsSet(ExecuteEventsBasedOnSaveData.DataType type, ExecuteEventsBasedOnSaveData.ComparisonType comparison, object saved, bool fires)
    {
        var save = Make<SaveDataManager>();
        // The runtime type of the inline value picks the AddValue overload, and a null value
        // leaves Value unset.
        switch (saved)
        {
            case int i: save.AddValue("Value", i); break;
            case float f: save.AddValue("Value", f); break;
            case bool b: save.AddValue("Value", b); break;
            case string s: save.AddValue("Value", s); break;
        }
        var check = Make<ExecuteEventsBasedOnSaveData>();
        // The check is run explicitly below rather than at a point the component picks.
        check.whenToCheckData = ExecuteEventsBasedOnSaveData.WhenToCheckData.other;
        check.saveDataStringToCheck = "Value";
        check.dataType = type;
        check.comparisonType = comparison;
        (check.intToCompareTo, check.floatToCompareTo, check.boolToCompareTo, check.stringToCompareTo) = (3, 1.5f, true, "yes");
        int fired = 0;
        check.eventsToExecute.AddListener(() => fired++);

        check.CheckConditions();

        Assert.Equal(fires ? 1 : 0, fired);
        // Bool and string values take only Equal and NotEqual: any other comparison on a saved
        // value must log an error and not fire, while an unset value logs nothing.
        bool misused = saved != null && type is ExecuteEventsBasedOnSaveData.DataType._bool or ExecuteEventsBasedOnSaveData.DataType._string
                       && comparison is not (ExecuteEventsBasedOnSaveData.ComparisonType.Equal or ExecuteEventsBasedOnSaveData.ComparisonType.NotEqual);
        Assert.Equal(misused, Host.Errors.Any());
    }

    // ---- 6. chapters ----

    [Fact]
    public void ACompletedChapterIsRecordedAndItsTimeReachesTheEndScreen()
    {
        const string select = "Assets/Scenes/ChapterSelect.unity", chapter = "Assets/Scenes/Chapter3.unity", end = "Assets/Scenes/End.unity";
        ChapterElement element = null;
        RecordChapterCompleteEvent complete = null;
        TMP_Text endText = null;
        // The chapter scene adds music and puts the completion recorder on its camera root,
        // roots[0].
        Register(chapter, roots =>
        {
            roots.Add(LevelScene.Inactive("Music"));
            roots[^1].AddComponent<BackgroundMusic>().GetComponent<StudioEventEmitter>().Event = "event:/Music/Chapter3";
            complete = roots[0].AddComponent<RecordChapterCompleteEvent>();
        });
        Register(end, roots =>
        {
            // The end screen text carries three placeholders that GameEndManager fills.
            endText = Text("End Text", roots[0].transform, "Played {TIME_PLAYED}; {AVERAGE_CHAPTER_TIME} a chapter; longest: {CHAPTER_TOOK_LONGEST}");
            roots[0].AddComponent<GameEndManager>().textComponent = endText;
        });
        Load(select, roots =>
        {
            element = roots[0].AddComponent<ChapterElement>();
            element.chapterNumber = 3;
            element.sceneToLoad = new SceneReference { ScenePath = chapter };
        });

        float start = Time.time;
        // Loading the chapter from its select element starts the chapter's music and its timing.
        element.LoadChapter();
        Assert.True(Reached(chapter));
        var music = BackgroundMusic.Instance.GetComponent<StudioEventEmitter>();
        Assert.True(music.IsPlaying());
        // About 125.2 seconds of game time pass in 0.1-second steps, which the end screen later
        // shows as 2 minutes and 5 seconds (125 = 2 × 60 + 5).
        Host.RunUntil(() => Time.time >= start + 125.2f, 2000, 0.1f);
        complete.RecordChapterComplete(3);

        var save = SaveDataManager.Instance;
        // On a first run both counters become 3, the music stops, and the chapter's start time
        // entry is removed.
        Assert.Equal(3, save.CheckSavedInt("LastChapterCompleted"));
        Assert.Equal(3, save.CheckSavedInt("LastNewChapterCompleted"));
        Assert.False(music.IsPlaying());
        Assert.Null(save.CheckSavedFloat("SceneData_Chapter_3_StartTime"));

        LevelManager.Instance.LoadScene(end);
        Assert.True(Reached(end));
        Host.Step();
        // With only one chapter timed, the total, the average and the longest all read the same 2
        // minutes and 5 seconds.
        Assert.Equal("Played 0 hours, 2 minutes and 5 seconds; 2 minutes and 5 seconds a chapter; longest: Chapter 3, completed in 2 minutes and 5 seconds", endText.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheEndScreenFillsItsValuesWhenNoChapterWasTimed()
    {
        TMP_Text endText = null;
        Load("Assets/Scenes/End.unity", roots =>
        {
            endText = Text("End Text", roots[0].transform, "Played {TIME_PLAYED}; {AVERAGE_CHAPTER_TIME} a chapter; longest: {CHAPTER_TOOK_LONGEST}");
            roots[0].AddComponent<GameEndManager>().textComponent = endText;
        });

        // With no chapter timed, every duration reads zero and the longest is reported as Chapter
        // -1.
        Assert.Equal("Played 0 hours, 0 minutes and 0 seconds; 0 minutes and 0 seconds a chapter; longest: Chapter -1, completed in 0 minutes and 0 seconds", endText.text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ReplayingAnEarlierChapterKeepsTheHighestAndClearsChapterData()
    {
        var save = Make<SaveDataManager>();
        var complete = Make<RecordChapterCompleteEvent>();
        complete.RecordChapterComplete(5);
        save.AddValue("Key", 1);
        save.AddValue("SceneData_Door", true);
        save.AddBlackboardToSaveData();

        // Replaying chapter 2 after 5: LastChapterCompleted follows the latest while
        // LastNewChapterCompleted keeps the highest. The merged Key resets to 0, and the
        // SceneData_ and time-spent entries are cleared.
        complete.RecordChapterComplete(2);

        Assert.Equal(2, save.CheckSavedInt("LastChapterCompleted"));
        Assert.Equal(5, save.CheckSavedInt("LastNewChapterCompleted"));
        Assert.Equal(0, save.CheckSavedInt("Key"));
        Assert.Null(save.CheckSavedBool("SceneData_Door"));
        Assert.Empty(save.GetAllDataEntriesContaining("_TimeSpentOnLevel"));
    }

    // ---- 7. one-value dialog ----

    private sealed class Dialog
    {
        /// <summary>
        /// Handles to what LoadDialog builds, so the tests can drive it without searching the
        /// scene.
        /// </summary>
        public RecordPlayerData Data;
        public TMP_InputField Input;
        public Button Submit, Confirm, Cancel;
        public CanvasGroup Ui, Modal;
        public TMP_Text Description, ModalText;
        public TMP_Dropdown Pronoun;
        public RevealText Reveal;
        public Interactable Source;
    }

    /// <summary>
    /// Builds Room with a RecordPlayerData dialog whose RecordDataValue targets PLAYER_NAME, plus a
    /// text window and the Interactable whose prompt is treated as having opened it. The test terms
    /// supply every string the dialog shows.
    /// </summary>
    private static Dialog LoadDialog()
    {
        LoadTerms();
        var d = new Dialog();
        Load(Room, roots =>
        {
            GameObject root = LevelScene.Inactive("Record Player Data");
            roots.Add(root);
            Transform t = root.AddComponent<RectTransform>();
            d.Data = root.AddComponent<RecordPlayerData>();
            root.AddComponent<RecordDataValue>().blackboardKey = "PLAYER_NAME";
            d.Data.uiBogey = (RectTransform)t;
            d.Data.uiCanvasGroup = d.Ui = root.AddComponent<CanvasGroup>();
            d.Data.inputField = d.Input = Ui<TMP_InputField>("Input", t);
            d.Data.inputFieldPlaceholder = Text("Placeholder", t);
            d.Data.requestedDataDescription = d.Description = Text("Description", t);
            d.Data.submitButton = d.Submit = Button("Submit", t);
            d.Data.activateUiButton = Button("Activate", t);
            d.Data.modalDialogueWindow = d.Modal = Group("Modal", t, 0f);
            d.Data.modalDialogueText = d.ModalText = Text("Modal Text", t);
            d.Data.modalConfirmButton = d.Confirm = Button("Confirm", t);
            d.Data.modalCancelButton = d.Cancel = Button("Cancel", t);
            d.Data.requestedDataDescriptionText = "Save tests/Ask";
            d.Data.inputFieldPlaceholderText = "Save tests/Placeholder";
            d.Data.validateChoice = "Save tests/Validate";
            d.Data.choiceNotAllowed = "Save tests/NotAllowed";
            d.Data.excludedValues.Add("Save tests/Excluded");
            d.Pronoun = Dropdown("Pronoun", t, "they", "she", "he");
            // Submit, Cancel and the pronoun dropdown are wired here; Confirm gets no listener, so
            // its effect in the tests comes from RecordPlayerData itself.
            d.Submit.onClick.AddListener(d.Data.OnValidatePlayerInputButton);
            d.Cancel.onClick.AddListener(d.Data.CloseModalWindow);
            d.Pronoun.onValueChanged.AddListener(d.Data.OnGenderDropdownChange);

            // The text window whose prompt opened the dialog: its one block is showing.
            GameObject window = LevelScene.Inactive("Text Window");
            roots.Add(window);
            d.Reveal = window.AddComponent<RevealText>();
            d.Reveal.regularTextAudio = d.Reveal.periodTextAudio = d.Reveal.commaTextAudio = "event:/Voice";
            // A single text block with currentTextBlock 0 marks the window as showing its prompt;
            // the dialog later sets it to -1.
            d.Reveal.textStrings = new List<TextPrompt.TextBlock> { new TextPrompt.TextBlock() };
            d.Reveal.currentTextBlock = 0;
            d.Source = LevelScene.Inactive("Prompt").AddComponent<Interactable>();
            d.Source.isInteractable = d.Source.canRepeatInteraction = false;
            d.Source.interfaceElement = d.Reveal.interfaceElement =
                new InteractableInterfaceSystem.InteractableInterfaceElement(d.Source, null, window.AddComponent<InteractableTextWindow>());
            d.Source.interfaceElement.textWindow.revealText = d.Reveal;
        });
        Host.Step();
        return d;
    }

    [Fact]
    public void TheDialogSavesAConfirmedValueClosesAndForwardsTheText()
    {
        var d = LoadDialog();
        bool closed = false;
        d.Reveal.OnTextPromptClosed += () => closed = true;
        // Handing over the source fills the description in the they form, since no pronoun is
        // saved, and hides the activate button.
        d.Data.RetrieveRevealTextComponent(d.Source);
        Assert.Equal("What shall they be called?", d.Description.text);
        Assert.False(d.Data.activateUiButton.gameObject.activeSelf);

        // Whitespace-only input must not open the confirm modal.
        d.Input.text = "   ";
        Host.Step();
        d.Submit.OnSubmit(null);
        Assert.Equal(0f, d.Modal.alpha);
        // Real input opens the modal after its fade, with the Validate term filled from USER_VALUE
        // and Cancel shown.
        d.Input.text = "Robin";
        Host.Step();
        d.Submit.OnSubmit(null);
        Host.RunFor(0.3f);
        Assert.Equal("Call you Robin?", d.ModalText.text);
        Assert.Equal(1f, d.Modal.alpha);
        Assert.True(d.Cancel.gameObject.activeSelf);

        // Confirming saves the value under PLAYER_NAME, hides and disables the dialog, and closes
        // the text prompt.
        d.Confirm.OnSubmit(null);
        Host.RunFor(0.3f);

        Assert.Equal("Robin", SaveDataManager.Instance.CheckSavedString("PLAYER_NAME"));
        Assert.Equal(0f, d.Ui.alpha);
        Assert.False(d.Ui.interactable);
        Assert.True(closed);
        Assert.Equal(-1, d.Reveal.currentTextBlock);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheDialogRefusesAnExcludedValue()
    {
        var d = LoadDialog();
        // Input matching the excluded term's translation must be refused.
        d.Input.text = "Nobody";
        Host.Step();
        d.Submit.OnSubmit(null);
        Host.RunFor(0.3f);
        // The NotAllowed term is shown without a Cancel button.
        Assert.Equal("Nobody is taken", d.ModalText.text);
        Assert.False(d.Cancel.gameObject.activeSelf);

        // Confirm then only closes the modal: the dialog stays up and nothing is saved.
        d.Confirm.OnSubmit(null);
        Host.RunFor(0.3f);

        Assert.Equal(0f, d.Modal.alpha);
        Assert.Equal(1f, d.Ui.alpha);
        Assert.Null(SaveDataManager.Instance.CheckSavedString("PLAYER_NAME"));
    }

    [Theory]
    [InlineData(1, "What shall she be called?")]
    [InlineData(2, "What shall he be called?")]
    public void ThePronounDropdownSavesThePronounAndRegendersTheText(int choice, string description)
    {
        var d = LoadDialog();
        // Choosing a pronoun saves its index as PLAYER_PRONOUN and re-renders the [[they/she/he]]
        // choice in the description.
        d.Pronoun.value = choice;
        d.Input.OnSelect(null);
        d.Input.OnDeselect(null);
        Host.Step();

        Assert.Equal(choice, SaveDataManager.Instance.CheckSavedInt("PLAYER_PRONOUN"));
        Assert.Equal(description, d.Description.text);
    }

    // ---- 8. the opening form ----

    private sealed class Form
    {
        /// <summary>
        /// Handles to what LoadForm builds; Text reads the sentence as currently rendered.
        /// </summary>
        public ClozeTest Cloze;
        public TMP_InputField Name, Nickname, Meal, Drink;
        public TMP_Dropdown Season, Pronoun;
        public Button Continue, Prefill;
        public CanvasGroup NotAllowed;
        public TMP_Text CantUse;
        public Animator Seasons;
        public ColorPaletteScriptableObject[] Palettes;
        public string Text => Cloze.textComponent.text;
    }

    /// <summary>
    /// Builds Room with a ClozeTest form of four text fields and two dropdowns wired to its change
    /// handlers, a prefill button, season palettes and a LoadNextLevel pointing at Next.
    /// </summary>
    private static Form LoadForm()
    {
        LoadTerms();
        Register(Next);
        var f = new Form();
        Load(Room, roots =>
        {
            GameObject root = LevelScene.Inactive("Form");
            roots.Add(root);
            Transform t = root.AddComponent<RectTransform>();
            var c = f.Cloze = root.AddComponent<ClozeTest>();
            // One @@INPUT_…@@ placeholder per field inside a link tag, a [[They/She/He]] choice,
            // and two @@PLAYER_…@@ values echoed at the end.
            c.textComponent = Text("Sentence", t, "I am <link=\"nameInput\">@@INPUT_NAME@@</link>, or <link=\"nicknameInput\">@@INPUT_NICKNAME@@</link>. " +
                "[[They/She/He]] likes <link=\"mealInput\">@@INPUT_MEAL@@</link> with <link=\"drinkInput\">@@INPUT_DRINK@@</link> in " +
                "<link=\"seasonInput\">@@INPUT_SEASON@@</link> as <link=\"pronounInput\">@@INPUT_PRONOUN@@</link>. @@PLAYER_NAME@@/@@PLAYER_NICKNAME@@");
            ((RectTransform)c.textComponent.transform).sizeDelta = new Vector2(3000f, 100f);
            c.nameInput = f.Name = Ui<TMP_InputField>("Name", t, 120f);
            c.nicknameInput = f.Nickname = Ui<TMP_InputField>("Nickname", t, 120f);
            c.mealInput = f.Meal = Ui<TMP_InputField>("Meal", t, 120f);
            c.drinkInput = f.Drink = Ui<TMP_InputField>("Drink", t, 120f);
            c.seasonInput = f.Season = Dropdown("Season", t, "spring", "summer", "autumn", "winter");
            c.pronounInput = f.Pronoun = Dropdown("Pronoun", t, "they", "she", "he");
            c.horizontalPadding = 10f;
            c.nameNotAllowedMessageCanvas = f.NotAllowed = Group("Not Allowed", t, 0f);
            c.cantUseCertainNamesTextComponent = f.CantUse = Text("Cant Use", t, "You can't use @@INVALID_PLAYER_INPUT@@.");
            c.continueButton = f.Continue = Button("Continue", t);
            f.Prefill = Button("Prefill", t);
            c.defaultNames = new List<LocalizedString> { "Player defined parameters/PlayerDefined_DefaultName_1", "Save tests/Name2" };
            c.defaultNicknames = new List<LocalizedString> { "Player defined parameters/PlayerDefined_DefaultNickname_1" };
            c.defaultMeals = new List<LocalizedString> { "Player defined parameters/PlayerDefined_DefaultMeal_1" };
            c.defaultDrinks = new List<LocalizedString> { "Player defined parameters/PlayerDefined_DefaultDrink_1" };
            c.namesWeCantUse = new List<LocalizedString> { "Save tests/Excluded" };
            c.readyToContinueSfx = "event:/UI/Ready";
            c.enteredUnusableNameSfx = "event:/UI/Unusable";
            c.correctedUnusableNameSfx = "event:/UI/Corrected";
            c.seasonAnimator = f.Seasons = Ui<Animator>("Seasons", t);
            // Four palettes in season order, so the chosen season index can be checked by
            // reference.
            f.Palettes = Enumerable.Range(0, 4).Select(_ => ScriptableObject.CreateInstance<ColorPaletteScriptableObject>()).ToArray();
            (c.springPalette, c.summerPalette, c.autumnPalette, c.winterPalette) = (f.Palettes[0], f.Palettes[1], f.Palettes[2], f.Palettes[3]);
            roots.Add(LevelScene.Inactive("Post Processing"));
            roots[^1].AddComponent<PostProcessing>().colorPalette = f.Palettes[0];
            c.loadNextLevelComponent = root.AddComponent<LoadNextLevel>();
            c.loadNextLevelComponent.levelToLoad = new SceneReference { ScenePath = Next };
            f.Name.onValueChanged.AddListener(c.OnChangeName);
            f.Nickname.onValueChanged.AddListener(c.OnChangeNickname);
            f.Meal.onValueChanged.AddListener(c.OnChangeFood);
            f.Drink.onValueChanged.AddListener(c.OnChangeDrink);
            f.Season.onValueChanged.AddListener(c.OnChangeSeason);
            f.Pronoun.onValueChanged.AddListener(c.OnChangePronouns);
            f.Continue.onClick.AddListener(c.OnContinueButtonPress);
            f.Prefill.onClick.AddListener(c.OnPrefillData);
        });
        // A short run lets the form lay out the sentence and place its fields.
        Host.RunFor(0.2f);
        return f;
    }

    [Fact]
    public void TheOpeningFormFillsItsSentenceAndContinueSavesItsAnswers()
    {
        var f = LoadForm();
        // Each input placeholder becomes a space tag of the field width plus horizontalPadding:
        // 120 + 10 = 130 for the text fields and 100 + 10 = 110 for the dropdowns at Ui's default
        // width. Unset player values show as underscores.
        Assert.StartsWith("I am <link=\"nameInput\"><space=130></link>, or", f.Text);
        Assert.EndsWith("They likes <link=\"mealInput\"><space=130></link> with <link=\"drinkInput\"><space=130></link> in " +
                        "<link=\"seasonInput\"><space=110></link> as <link=\"pronounInput\"><space=110></link>. ____________/____________", f.Text);
        // Fields are placed along the sentence, so the name field sits left of the nickname field.
        Assert.True(((RectTransform)f.Name.transform).anchoredPosition.x < ((RectTransform)f.Nickname.transform).anchoredPosition.x);
        Assert.False(f.Continue.interactable);

        (f.Name.text, f.Nickname.text, f.Meal.text, f.Drink.text) = ("Robin", "Rob", "Soup", "Tea");
        // Pronoun 2 gives He, and season 2 sets the animator's Season integer and swaps
        // PostProcessing to the third palette.
        f.Pronoun.value = 2;
        f.Season.value = 2;

        Assert.Contains("He likes", f.Text);
        Assert.EndsWith("Robin/Rob", f.Text);
        Assert.True(f.Continue.interactable);
        Assert.Equal(2, f.Seasons.GetInteger("Season"));
        Assert.Same(f.Palettes[2], PostProcessing.Instance.colorPalette);

        // Continue saves each answer under its PLAYER_ key, pronoun and season as ints, and then
        // loads Next.
        f.Continue.OnSubmit(null);
        Assert.True(Reached(Next));
        var save = SaveDataManager.Instance;
        Assert.Equal(new[] { "Robin", "Rob", "Soup", "Tea" }, new[] { "PLAYER_NAME", "PLAYER_NICKNAME", "PLAYER_MEAL", "PLAYER_DRINK" }.Select(save.CheckSavedString));
        Assert.Equal(2, save.CheckSavedInt("PLAYER_PRONOUN"));
        Assert.Equal(2, save.CheckSavedInt("PLAYER_SEASON"));
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData("Robin", "Rob", true, null)]
    [InlineData("Robin", " ", false, null)]
    [InlineData("Robin", "Robin", false, "Robin")]
    [InlineData("Nobody", "Rob", false, "Nobody")]
    [InlineData("Nobody", "Nobody", false, "Nobody, Nobody")]
    public void TheFormRefusesBlankReservedAndRepeatedNames(string name, string nickname, bool valid, string refused)
    {
        var f = LoadForm();
        (f.Meal.text, f.Drink.text, f.Name.text, f.Nickname.text) = ("Soup", "Tea", name, nickname);
        Host.RunFor(0.4f);

        Assert.Equal(valid, f.Continue.interactable);
        Assert.Equal(refused == null ? 0f : 1f, f.NotAllowed.alpha);
        if (refused != null) Assert.Equal($"You can't use <b>{refused}</b>.", f.CantUse.text);
    }

    [Fact]
    public void PrefillCyclesTheDefaultsButKeepsTypedText()
    {
        var f = LoadForm();
        // The first prefill takes the first default of each list, which makes the form complete.
        f.Prefill.OnSubmit(null);
        Assert.Equal(new[] { "Name", "Nickname", "Meal", "Drink" }, new[] { f.Name.text, f.Nickname.text, f.Meal.text, f.Drink.text });
        Assert.True(f.Continue.interactable);

        f.Prefill.OnSubmit(null);
        // A second prefill moves names on to the next entry while single-entry lists repeat.
        Assert.Equal(("Second name", "Nickname"), (f.Name.text, f.Nickname.text));
        f.Name.text = "Robin";
        f.Prefill.OnSubmit(null);
        // Typed text is left alone and shows in the echoed sentence.
        Assert.Equal("Robin", f.Name.text);
        Assert.EndsWith("Robin/Nickname", f.Text);
    }

    // ---- 9. character creation ----

    private static CharacterCreationScriptableObject Sets(int count, out Sprite[][] sprites)
    {
        // Builds count texture sets, each with one 1×1 sprite per required type (Neutral, Happy),
        // and returns the sprites so renderers can be checked by reference.
        var sets = ScriptableObject.CreateInstance<CharacterCreationScriptableObject>();
        sets.requiredTextureTypes = new List<string> { "Neutral", "Happy" };
        sprites = new Sprite[count][];
        for (int i = 0; i < count; i++)
        {
            sprites[i] = new[] { 0, 1 }.Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
            sets.texturesList.Add(new CharacterCreationScriptableObject.TextureContainer { name = "Set " + i, sprites = sprites[i].ToList() });
        }
        return sets;
    }

    [Fact]
    public void CharacterCreationCyclesPartsAndSavesThemBeforeLoadingTheNextScene()
    {
        Register(Next);
        CharacterCreationManager m = null;
        Sprite[][] faces = null, legs = null;
        Load(Room, roots =>
        {
            GameObject go = LevelScene.Inactive("Character Creation");
            roots.Add(go);
            m = go.AddComponent<CharacterCreationManager>();
            m.faceTextureSets = Sets(3, out faces);
            m.legsTextureSets = Sets(2, out legs);
            // Index 1 picks the second sprite of the current face set, which is why faces[0][1]
            // shows at first.
            m.faceToShowIndex = 1;
            m.clothPrefabs = ScriptableObject.CreateInstance<CharacterCreationPrefabsScriptableObject>();
            for (int i = 0; i < 3; i++) m.clothPrefabs.prefabsList.Add(Host.MakePrefab(LevelScene.Inactive("Cloth " + i).transform).gameObject);
            m.faceSpriteRenderer = LevelScene.Inactive("Face", go.transform).AddComponent<SpriteRenderer>();
            m.legsSpriteRenderer = LevelScene.Inactive("Legs", go.transform).AddComponent<SpriteRenderer>();
            m.clothParentTransform = LevelScene.Inactive("Wardrobe", go.transform).transform;
            foreach (Transform child in go.transform) child.gameObject.SetActive(true);
            m.sceneToLoad = new SceneReference { ScenePath = Next };
        });
        Assert.Same(faces[0][1], m.faceSpriteRenderer.sprite);
        Assert.Same(legs[0][0], m.legsSpriteRenderer.sprite);

        // Both indexes wrap: face goes 0, 1, 0, then back round to 2 of 3; legs goes 0, 1, wraps
        // to 0, then back to 1 of 2; cloth goes from 0 to 2, so only the third child is active.
        m.IncrementFaceTextureIndex();
        m.DecrementFaceTextureIndex();
        m.DecrementFaceTextureIndex();
        m.IncrementLegsTextureIndex();
        m.IncrementLegsTextureIndex();
        m.DecrementLegsTextureIndex();
        m.DecrementClothPrefabIndex();

        Assert.Same(faces[2][1], m.faceSpriteRenderer.sprite);
        Assert.Same(legs[1][0], m.legsSpriteRenderer.sprite);
        Assert.Equal(new[] { false, false, true }, m.clothParentTransform.Cast<Transform>().Select(c => c.gameObject.activeSelf));

        // Validation saves the three indexes and starts a 0.5-second fade while Room is still
        // active; Next loads once it is done.
        m.ValidateCharacterCreation();
        var save = SaveDataManager.Instance;
        Assert.Equal(new int?[] { 2, 1, 2 }, new[] { "PLAYER_FACE", "PLAYER_LEGS", "PLAYER_CLOTH" }.Select(save.CheckSavedInt));
        Assert.True(SceneTransitionManager.Instance.IsCurrentlyFading());
        Assert.Equal(0.5f, SceneTransitionManager.Instance.fadeTime);
        Host.RunFor(0.5f);
        Assert.Equal(Room, SceneManager.GetActiveScene().path);
        Assert.True(Reached(Next));
        Assert.Empty(Host.Errors);
    }
}
