/*
 * Wraps one Steamworks achievement, chosen by achievementId, with context-menu actions to read,
 * trigger or clear it. The component destroys its own GameObject as soon as it is enabled.
 */
using UnityEngine;

public class SteamAchievementsManager : MonoBehaviour
{
    public string achievementId = "TEST_ACHIEVEMENT";
    public bool canUnlockAchievement = true;
    
    private SteamManager _steamManager;

    private void OnEnable()
    {
        //Destroy SteamAchievementsManager
        Destroy(gameObject);
    }

    private void OnDisable()
    {
    }

    [ContextMenu("Check if Achievement Unlocked")]
    public void IsAchievementUnlocked()
    {
        var achievement = new Steamworks.Data.Achievement(achievementId);
        
        Debug.Log($"Achievement {achievementId} status: {achievement.State}");
    }

    [ContextMenu("Unlock Achievement")]
    public void UnlockAchievement()
    {
        // canUnlockAchievement gates triggering only; checking and clearing ignore it.
        if (!canUnlockAchievement) return;

        var achievement = new Steamworks.Data.Achievement(achievementId);
        achievement.Trigger();
        
        Debug.Log($"Achievement {achievementId} unlocked!");
    }
    
    [ContextMenu("Clear Achievement Unlock")]
    public void ClearAchievementStatus()
    {
        var achievement = new Steamworks.Data.Achievement(achievementId);
        achievement.Clear();
        
        Debug.Log($"Achievement {achievementId} cleared");
    }

    public void SetCanUnlockAchievement(bool canUnlock)
    {
        canUnlockAchievement = canUnlock;
    }

    /// <summary>
    /// Each action builds its Achievement from achievementId when called, so later calls use the
    /// new id.
    /// </summary>
    public void SetAchievementId(string newId)
    {
        achievementId = newId;
    }
}
