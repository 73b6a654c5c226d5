using System;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// This script is attached to the last text window, and fills in game statistics based on SaveDataManager.cs's saved data. 
/// </summary>
public class GameEndManager : MonoBehaviour
{
    public TMP_Text textComponent;

    private void Start()
    {
        // TimeSpan.Hours, Minutes and Seconds are components, not totals. Whole days are left out
        // of the text, so 90061 s reads as 1 hours, 1 minutes and 1 seconds.
        TimeSpan currentTimeSpan = TimeSpan.FromSeconds(CalculateTotalPlayTime());
        TimeSpan averageTimeSpan = TimeSpan.FromSeconds(CalculateAverageTimeSpentOnLevels());
        
        // If a placeholder is missing from the text, Replace leaves the text unchanged.
        textComponent.text = textComponent.text.
            Replace("{TIME_PLAYED}", $"{currentTimeSpan.Hours} hours, {currentTimeSpan.Minutes} minutes and {currentTimeSpan.Seconds} seconds");
        textComponent.text = textComponent.text.
            Replace("{AVERAGE_CHAPTER_TIME}", $"{averageTimeSpan.Minutes} minutes and {averageTimeSpan.Seconds} seconds");
        textComponent.text = textComponent.text.
            Replace("{CHAPTER_TOOK_LONGEST}", $"{GetLongestCompletionTime()}");
    }

    public void OpenWebpage(string linkToWebPage = "https://studio.example/theotherside/index.html")
    {
        Application.OpenURL(linkToWebPage);
    }

    /// <summary>
    /// Calculates the total amount of time played, across all scenes and runs of the scene.
    /// </summary>
    /// <returns></returns>
    private float CalculateTotalPlayTime()
    {
        // Grab all time spent on levels and add them together
        SaveDataManager saveDataManager = SaveDataManager.Instance;
        // Here every matched key is expected to hold a float, because .Value is read directly. The
        // average below skips keys without one.
        return saveDataManager.GetAllDataEntriesContaining("_TimeSpentOnLevel")
            .Select(key => saveDataManager.CheckSavedFloat(key).Value)
            .Sum();
    }

    /// <summary>
    /// Calculates the average total amount of time played, per scene.
    /// </summary>
    /// <returns></returns>
    private float CalculateAverageTimeSpentOnLevels()
    {
        // Grab all saved times and average them
        SaveDataManager saveDataManager = SaveDataManager.Instance;
        return saveDataManager.GetAllDataEntriesContaining("_TimeSpentOnLevel")
            .Where(key => saveDataManager.CheckSavedFloat(key) != null)
            .Select(key => saveDataManager.CheckSavedFloat(key).Value)
            .DefaultIfEmpty()
            .Average();
    }
    
    private string GetLongestCompletionTime()
    {
        SaveDataManager saveDataManager = SaveDataManager.Instance;
        float matchedValue = 0;
        
        // If no entry is above 0, the text reports chapter -1 with zero minutes and seconds.
        int currentChapter = -1;
        foreach (var key in saveDataManager.GetAllDataEntriesContaining("_TimeSpentOnLevel"))
        {
            float? foundValue = saveDataManager.CheckSavedFloat(key);
            // Only a strictly larger time replaces the current one, so the first key wins ties.
            if (foundValue <= matchedValue)
            {
                continue;
            }
            
            if (foundValue != null)
            {
                matchedValue = (float)foundValue;
            }
            
            // A bit convoluted, but there's no easier way to convert the string to a number in one-liner fashion
            int.TryParse(new string(key.SkipWhile(x => !char.IsDigit(x)).TakeWhile(x => char.IsDigit(x)).ToArray()), out currentChapter);
        }

        var timeSpan = TimeSpan.FromSeconds(matchedValue);
        return $"Chapter {currentChapter}, completed in {timeSpan.Minutes} minutes and {timeSpan.Seconds} seconds";
    }
}
