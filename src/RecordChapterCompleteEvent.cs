/*
 * Records a finished chapter in save data. It stores the chapter as the last one completed, and
 * raises the most-advanced record if none exists or this chapter is higher. It then stops
 * background music, adds the time since the chapter's stored start to its running total, clears
 * chapter-specific save data and unloads unused assets.
 */
using UnityEngine;

public class RecordChapterCompleteEvent : MonoBehaviour
{
    private const string MostAdvancedChapterCompleteSaveDataKey = "LastNewChapterCompleted";
    private const string LastChapterCompleteSaveDataKey = "LastChapterCompleted";
    
    public void RecordChapterComplete(int chapterNumber)
    {        
        var saveDataManager = SaveDataManager.Instance;
        SaveDataManager.Instance.AddValue(LastChapterCompleteSaveDataKey, chapterNumber, false);
        var mostAdvancedChapterComplete = saveDataManager.CheckSavedInt(MostAdvancedChapterCompleteSaveDataKey);
        // A null result means no record exists yet. With 3 stored, completing chapter 2 leaves 3
        // in place.
        if (mostAdvancedChapterComplete is null || mostAdvancedChapterComplete < chapterNumber)
        {            
            Debug.LogFormat("Assigning {0} to {1} SaveData int", chapterNumber, MostAdvancedChapterCompleteSaveDataKey);
            SaveDataManager.Instance.AddValue(MostAdvancedChapterCompleteSaveDataKey, chapterNumber, false);
        }

        if (BackgroundMusic.Instance != null) BackgroundMusic.Instance.StopBackgroundMusic();
        // The time since ChapterElement stored the chapter's start time, added up over replays,
        // for GameEndManager's "_TimeSpentOnLevel" statistics.
        var startTime = saveDataManager.CheckSavedFloat("SceneData_Chapter_" + chapterNumber + "_StartTime");
        if (startTime != null) saveDataManager.AddValue("Chapter_" + chapterNumber + "_TimeSpentOnLevel", Time.time - startTime.Value, true);
        SaveDataManager.Instance.ClearChapterSpecificSaveData();
        Resources.UnloadUnusedAssets();
    }
}
