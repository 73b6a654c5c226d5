/*
 * Keeps the game's persistent key/value data (strings, ints, floats and bools) in a GameSave
 * object, loaded from and written back to PlayerPrefs as one JSON string under "SaveData". One
 * instance survives scene loads, and any later copy destroys itself when enabled. Reads check the
 * blackboard dictionaries first and fall back to the GameSave's top-level dictionaries, while
 * writes always land in the blackboard, so a blackboard entry shadows a top-level one with the
 * same key. Each AddValue call that does not return early raises a typed change event and saves
 * immediately. Loading also pushes saved options to FMOD buses, the localization language and a
 * global dither shader value.
 */
#nullable enable
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Leguar.TotalJSON;
using UnityEngine;
using FMODUnity;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using I2.Loc;

#pragma warning disable CS0618 // Obsolete Warning JSON utility

public class SaveDataManager : RegisterGlobalParameters
{
    /// <summary>
    /// Set by the first instance to be enabled; later instances compare against it to decide
    /// whether to destroy themselves or to skip saving.
    /// </summary>
    public static SaveDataManager Instance;

    public bool displayDebugPanel = false;
    [SerializeField][TextArea(50, 100)] private string _debugPanelString;

    //Init Game Save
    private GameSave _gameSave = new();
    
    //Delegate for string events
    public delegate void StringChangedDelegate(string dictKey, string addedValue, string prevValue);
    /// <summary>
    /// Raised by the string AddValue with the argument passed in, not the combined additive result,
    /// and the previous value, which is null when the key was new.
    /// </summary>
    public event StringChangedDelegate OnStringChanged;
    
    //Delegate for int events
    public delegate void IntChangedDelegate(string dictKey, int? addedValue, int? prevValue);
    /// <summary>
    /// Raised by the int AddValue; with additive on, a stored 3 plus an argument of 2 stores 5 but
    /// reports (key, 2, 3).
    /// </summary>
    public event IntChangedDelegate OnIntChanged;

    //Delegate for float events
    public delegate void FloatChangedDelegate(string dictKey, float? addedValue, float? prevValue);
    public event FloatChangedDelegate OnFloatChanged;

    //Delegate for bool events
    public delegate void BoolChangedDelegate(string dictKey, bool? addedValue, bool? prevValue);
    public event BoolChangedDelegate OnBoolChanged;
    
    //Instantiate Singleton
    public override void OnEnable() 
    {
        // A second manager, for example one placed in a later scene, removes itself so only the
        // first instance's data is used.
        if(Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        // Loading happens before base.OnEnable so saved values are already in place when parameter
        // values are first requested.
        Load();

        // DontDestroyOnLoad only works on root objects, so the manager is detached from any parent
        // first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
        
        base.OnEnable();
    }

    public void OnDestroy()
    {
        // Duplicates destroyed in OnEnable never loaded and still hold an empty GameSave, so
        // letting them save would overwrite the stored data.
        if (this != Instance) return;
        Debug.Log("Destroying SaveDataManager, will save data to PlayerPrefs...");
        Save();
    }
    
    //Create Register Parm Commands for Loc Manager
    public override string GetParameterValue(string paramName)
    {
        // Each known parameter returns its saved value, or a localized default for text values and
        // "12" for age and season; unknown names return null.
        return paramName switch
        {
            "PLAYER_NAME" => CheckSavedString("PLAYER_NAME") ?? LocalizationManager.GetTranslation("Player defined parameters/PlayerDefined_DefaultName_1"),
            "PLAYER_NICKNAME" => CheckSavedString("PLAYER_NICKNAME") ?? LocalizationManager.GetTranslation("Player defined parameters/PlayerDefined_DefaultNickname_1"),
            "PLAYER_AGE" => CheckSavedInt("PLAYER_AGE")?.ToString() ?? "12",
            "PLAYER_SEASON" => CheckSavedInt("PLAYER_SEASON")?.ToString() ?? "12",
            "PLAYER_DRINK" => CheckSavedString("PLAYER_DRINK") ?? LocalizationManager.GetTranslation("Player defined parameters/PlayerDefined_DefaultDrink_1"),
            "PLAYER_MEAL" => CheckSavedString("PLAYER_MEAL") ?? LocalizationManager.GetTranslation("Player defined parameters/PlayerDefined_DefaultMeal_1"),
            _ => null
        };
    }

    public PlayerTile.Pronoun RetrievePlayerDefinedPronouns()
    {
        // A missing key becomes 0, and it falls through to TheyThem like any other unlisted
        // number.
        var value = CheckSavedInt("PLAYER_PRONOUN") ?? 0;

        return value switch
        {
            1 => PlayerTile.Pronoun.SheHer,
            2 => PlayerTile.Pronoun.HeHim,
            0 => PlayerTile.Pronoun.TheyThem,
            _ => PlayerTile.Pronoun.TheyThem
        };
    }

    [ContextMenu("Clear Save Data")]
    public void ClearSaveData()
    {
        Debug.Log("Clear PlayerPrefs");
        // DeleteAll removes every PlayerPrefs key, not just "SaveData", and the scene reload
        // rebuilds state from the emptied store.
        PlayerPrefs.DeleteAll();
        _gameSave = new GameSave();
        LevelManager.Instance.LoadScene(SceneManager.GetActiveScene().name, true);
    }

    //Save Data
    private void Save()
    {
        if(_gameSave == null)
        {
            Debug.LogWarning("game save is null");
        }

        var serializeSettings = new SerializeSettings
        {
            AllowNonStringDictionaryKeys = true
        };

        // Non-string dictionary keys are allowed in the serializer settings; the whole GameSave
        // becomes one JSON string.
        string json = JSON.Serialize(_gameSave, serializeSettings).CreateString();

        PlayerPrefs.SetString("SaveData", json);
        // PlayerPrefs.Save writes the prefs to disk at once instead of waiting for the application
        // to quit.
        PlayerPrefs.Save();
    }

    //Load Data
    private void Load()
    {
        // Starting from a fresh GameSave means a missing or empty save leaves an empty store
        // rather than the previous contents.
        _gameSave = new GameSave();

        string json = PlayerPrefs.HasKey("SaveData") ? PlayerPrefs.GetString("SaveData") : "";
        
        //if no save data, return empty Blackboard
        if(json == "")
        {
            // With no stored data the method returns before the volume, language and dither
            // settings are applied, so those keep their current values.
            return;
        }

        JSON parsedJson = JSON.ParseString(json);

        // RequireAllFieldsArePopulated is off so JSON lacking some GameSave fields still loads,
        // with those fields left at their defaults.
        var deserializeSettings = new DeserializeSettings
        {
            AllowNonStringDictionaryKeys = true,
            AllowFieldsToBeObjects = true,
            RequireAllFieldsArePopulated = false
        };

        _gameSave = parsedJson.Deserialize<GameSave>(deserializeSettings);
        
        // These run only after deserialization, because each reads its option from the freshly
        // loaded store.
        ApplyVolumeSettings();
        SetGameLanguage();
        SetDitherStrength();
    }

    private void ApplyVolumeSettings()
    {
        // The single SFX option drives the Ambient, SFX and UI buses; music has its own option,
        // and both default to 1 when unsaved.
        var sfxVol = CheckSavedFloat("Options_SFX") ?? 1f;
        var musicVol = CheckSavedFloat("Options_Music") ?? 1f;
        
        RuntimeManager.GetBus("bus:/Ambient").setVolume(sfxVol);
        RuntimeManager.GetBus("bus:/SFX").setVolume(sfxVol);
        RuntimeManager.GetBus("bus:/UI").setVolume(sfxVol);
        RuntimeManager.GetBus("bus:/Music").setVolume(musicVol);
    }

    private void SetDitherStrength()
    {
        var ditherStrengthSetting = CheckSavedFloat("Options_Dither");
        // The saved option is a step index: 1 gives 0.4 and 2 gives 0.7, while a missing value or
        // anything unlisted gives full strength 1.
        var ditherStrength = ditherStrengthSetting switch
        {
            0 => 0,
            1 => 0.4f,
            2 => 0.7f,
            3 => 1f,
            _ => 1f
        };
        Shader.SetGlobalFloat("DitherStrength", ditherStrength);
    }

    private void SetGameLanguage()
    {
        var setting = CheckSavedInt("Options_Language") ?? 0;
        // An index outside 0 to 4 keeps the current language instead of forcing one; a missing
        // option gives 0, English.
        LocalizationManager.CurrentLanguage = setting switch
        {
            0 => "English",
            1 => "French",
            2 => "German",
            3 => "Portuguese (Brazil)",
            4 => "Spanish",
            _ => LocalizationManager.CurrentLanguage
        };
    }

    [ContextMenu("Clear Chapter Specific Data")]
    public void ClearChapterSpecificSaveData()
    {
        // The non-additive int overload sets each counter to 0; a counter already at 0 returns
        // early without an event or a save.
        AddValue("Key", 0, false);
        AddValue("Mirror", 0, false);
        AddValue("SpecialTicket", 0, false);
        AddValue("BossKey", 0, false);
        
        var message = "Clear chapter specific Save data...\nSave data entries removed:\n";
        
        // Only top-level keys containing "SceneData_" are found and removed, and the removals
        // reach PlayerPrefs only on the next Save call.
        foreach (var entry in GetAllDataEntriesContaining("SceneData_"))
        {
            message += entry + "\n";
            ClearEntry(entry);
        }
        Debug.Log(message);
    }

    [ContextMenu("Clear Scene Specific Data")]
    public void ClearSceneSpecificData(string sceneDataString)
    {
        // An empty argument means the current scene, built from the active scene's path by
        // CurrentSceneDataString.
        if(sceneDataString == "") sceneDataString = Instance.CurrentSceneDataString();
        
        var message = "Clear scene specific Save data...\nSave data entries removed:\n";

        // The key list is built in full before the loop, so removing entries does not change a
        // collection that is being enumerated.
        foreach (var entry in GetAllDataEntriesContaining(sceneDataString))
        {
            message += entry + "\n";
            ClearEntry(entry);
        }

        Debug.Log(message);
    }
    
    //AddValue Method for strings
    public void AddValue(string key, string value, bool additive=false)
    {
        var saveValue = value;
        string? previousValue = null;

        // An existing blackboard value is checked first, matching the lookup order of
        // CheckSavedString.
        if (_gameSave.blackboard.SavedStringDictionary.ContainsKey(key))
        {
            previousValue = _gameSave.blackboard.SavedStringDictionary[key];
            if (additive)
            {
                // The new text goes in front of the stored text: stored "ab" plus value "c" saves
                // "cab".
                saveValue += previousValue;
            }
            else
            {
                // Writing an unchanged value returns without raising the event or saving.
                if (previousValue == saveValue)
                    return;
            }

            _gameSave.blackboard.SavedStringDictionary[key] = saveValue;
        }
        else if (_gameSave.SavedStringDictionary.ContainsKey(key))
        {
            previousValue = _gameSave.SavedStringDictionary[key];
            if (additive)
            {
                saveValue += previousValue;
            }
            else
            {
                if (previousValue == saveValue)
                    return;
            }

            // A value found only in the top-level dictionary is not changed there; the result goes
            // into the blackboard, which then shadows it.
            _gameSave.blackboard.SavedStringDictionary[key] = saveValue;
        }
        else
        {
            // New keys are added to the blackboard, and the event reports a null previous value.
            _gameSave.blackboard.SavedStringDictionary.Add(key, value);
        }

        OnStringChanged?.Invoke(key, value, previousValue);
        Save();
    }
    
    //AddValue Method for floats
    public void AddValue(string key, float value, bool additive=false)
    {
        var saveValue = value;

        float? previousValue = null;
        if (_gameSave.blackboard.SavedFloatDictionary.ContainsKey(key))
        {
            previousValue = _gameSave.blackboard.SavedFloatDictionary[key];
            if (additive)
            {
                saveValue += previousValue.Value;
            }
            else
            {
                // Float equality is exact, so values that differ only by rounding still count as a
                // change and are saved.
                if (previousValue == saveValue)
                    return;
            }

            _gameSave.blackboard.SavedFloatDictionary[key] = saveValue;
        }
        else if (_gameSave.SavedFloatDictionary.ContainsKey(key))
        {
            previousValue = _gameSave.SavedFloatDictionary[key];
            if (additive)
            {
                saveValue += previousValue.Value;
            }
            else
            {
                if (previousValue == saveValue)
                    return;
            }

            // As with strings, the top-level entry stays untouched and the blackboard copy takes
            // precedence on later reads.
            _gameSave.blackboard.SavedFloatDictionary[key] = saveValue;
        }
        else
        {
            _gameSave.blackboard.SavedFloatDictionary.Add(key, value);
        }
        
        OnFloatChanged?.Invoke(key, value, previousValue);
        
        Save();
    }
    
    //AddValue Method for ints
    public void AddValue(string key, int value, bool additive=false)
    {
        var saveValue = value;

        int? previousValue = null;

        if (_gameSave.blackboard.SavedIntDictionary.ContainsKey(key))
        {
            previousValue = _gameSave.blackboard.SavedIntDictionary[key];
            if (additive)
            {
                // Additive mode adds the argument to the stored number: stored 3 with an argument
                // of 2 saves 5.
                saveValue += previousValue.Value;
            }
            else
            {
                if (previousValue == saveValue)
                    return;
            }

            _gameSave.blackboard.SavedIntDictionary[key] = saveValue;
        }
        else if (_gameSave.SavedIntDictionary.ContainsKey(key))
        {
            previousValue = _gameSave.SavedIntDictionary[key];
            if (additive)
            {
                saveValue += previousValue.Value;
            }
            else
            {
                if (previousValue == saveValue)
                    return;
            }

            _gameSave.blackboard.SavedIntDictionary[key] = saveValue;
        }
        else
        {
            _gameSave.blackboard.SavedIntDictionary.Add(key, value);
        }
        
        OnIntChanged?.Invoke(key, value, previousValue);
        
        Save();
    }

    /// <summary>
    /// Unlike the other overloads there is no additive mode and no early return, so an unchanged
    /// bool still raises the event and saves.
    /// </summary>
    public void AddValue(string key, bool value)
    {
        if (_gameSave.blackboard.SavedBoolDictionary.ContainsKey(key))
        {
            var prevValue = _gameSave.blackboard.SavedBoolDictionary[key]; 
            _gameSave.blackboard.SavedBoolDictionary[key] = value;
            OnBoolChanged?.Invoke(key, value, prevValue);
        }
        else if (_gameSave.SavedBoolDictionary.ContainsKey(key))
        {
            var prevValue = _gameSave.SavedBoolDictionary[key]; 
            // The top-level value supplies the previous value, but the new value is written to the
            // blackboard.
            _gameSave.blackboard.SavedBoolDictionary[key] = value;
            OnBoolChanged?.Invoke(key, value, prevValue);
        }
        else
        {
            _gameSave.blackboard.SavedBoolDictionary.Add(key, value);
            OnBoolChanged?.Invoke(key, value, null);
        }
        
        Save();
    }

    //Check Dictionaries for Values
    [CanBeNull] public int? CheckSavedInt(string key)
    {
        int? value = null;
        // Returns null when neither dictionary has the key, so callers use ?? to supply defaults.
        if (_gameSave.blackboard.SavedIntDictionary.ContainsKey(key))
        {
            value = _gameSave.blackboard.SavedIntDictionary[key];
        }
        else if (_gameSave.SavedIntDictionary.ContainsKey(key))
        {
            value = _gameSave.SavedIntDictionary[key];
        }

        return value;
    }

    [CanBeNull] public string CheckSavedString(string key)
    {
        string? value = null;
        
        if (_gameSave.blackboard.SavedStringDictionary.ContainsKey(key))
        {
            value = _gameSave.blackboard.SavedStringDictionary[key];
        }
        else if (_gameSave.SavedStringDictionary.ContainsKey(key))
        {
            value = _gameSave.SavedStringDictionary[key];
        }
        return value;
    }
    
    [CanBeNull] public float? CheckSavedFloat(string key)
    {
        float? value = null;
        
        if (_gameSave.blackboard.SavedFloatDictionary.ContainsKey(key))
        {
            value = _gameSave.blackboard.SavedFloatDictionary[key];
        }
        else if (_gameSave.SavedFloatDictionary.ContainsKey(key))
        {
            value = _gameSave.SavedFloatDictionary[key];
        }
        return value;
    }
    
    [CanBeNull] public bool? CheckSavedBool(string key)
    {
        bool? value = null;
        
        if (_gameSave.blackboard.SavedBoolDictionary.ContainsKey(key))
        {
            value = _gameSave.blackboard.SavedBoolDictionary[key];
        }
        else if (_gameSave.SavedBoolDictionary.ContainsKey(key))
        {
            value = _gameSave.SavedBoolDictionary[key];
        }
        return value;
    }

    private List<string> GetAllSceneDataEntries()
    {
        var entries = new List<string>();
        // Matches only keys that start with "SceneData_", and only in the top-level dictionaries.
        entries.AddRange(from key in _gameSave.SavedStringDictionary.Keys where key.StartsWith("SceneData_") select key);
        entries.AddRange(from key in _gameSave.SavedBoolDictionary.Keys where key.StartsWith("SceneData_") select key);
        entries.AddRange(from key in _gameSave.SavedFloatDictionary.Keys where key.StartsWith("SceneData_") select key);
        entries.AddRange(from key in _gameSave.SavedIntDictionary.Keys where key.StartsWith("SceneData_") select key);

        return entries;
    }

    public List<string> GetAllDataEntriesContaining(string containingInKey)
    {
        var entries = new List<string>();
        // Substring matching over the top-level dictionaries only; an empty argument matches every
        // key, and a key stored under two types appears once per dictionary.
        entries.AddRange(from key in _gameSave.SavedStringDictionary.Keys where key.Contains(containingInKey) select key);
        entries.AddRange(from key in _gameSave.SavedBoolDictionary.Keys where key.Contains(containingInKey) select key);
        entries.AddRange(from key in _gameSave.SavedFloatDictionary.Keys where key.Contains(containingInKey) select key);
        entries.AddRange(from key in _gameSave.SavedIntDictionary.Keys where key.Contains(containingInKey) select key);

        return entries;
    }

    public string CurrentSceneDataString()
    {
        // Uses the scene path rather than its name, so two scenes with the same name in different
        // folders get separate prefixes.
        return $"SceneData_{SceneManager.GetActiveScene().path}";
    }

    private void ClearEntry(string sceneDataEntry)
    {
        // Dictionaries are tried in the order bool, string, float, int, and only the first match
        // is removed; a duplicate key listed twice is removed from the next dictionary on its
        // second call.
        if (_gameSave.SavedBoolDictionary.ContainsKey(sceneDataEntry))
        {
            _gameSave.SavedBoolDictionary.Remove(sceneDataEntry);
            return;
        }
        if (_gameSave.SavedStringDictionary.ContainsKey(sceneDataEntry))
        {
            _gameSave.SavedStringDictionary.Remove(sceneDataEntry);
            return;
        }
        if (_gameSave.SavedFloatDictionary.ContainsKey(sceneDataEntry))
        {
            _gameSave.SavedFloatDictionary.Remove(sceneDataEntry);
            return;
        }
        if (_gameSave.SavedIntDictionary.ContainsKey(sceneDataEntry))
        {
            _gameSave.SavedIntDictionary.Remove(sceneDataEntry);
            return;
        }

        // Blackboard entries are never removed here, so a key that exists only in the blackboard
        // reaches this error.
        Debug.LogErrorFormat("Trying to remove save data entry with key {0}, but key was not found in database.", sceneDataEntry);
    }

    [ContextMenu("Add Blackboard to Save Data")]
    public void AddBlackboardToSaveData()
    {
        _gameSave.AddBlackboardToSaveData();
    }

    [ContextMenu("Clear Blackboard")]
    public void ClearBlackboard()
    {
        _gameSave.ClearBlackboard();
        // The active scene is reloaded by name after clearing, as ClearSaveData does.
        LevelManager.Instance.LoadScene(SceneManager.GetActiveScene().name, true);
    }
}
