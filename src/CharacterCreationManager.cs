/*
 * Runs the character creation screen. Awake spawns one inactive copy of each cloth prefab under
 * clothParentTransform, shows the first one, sets the face and legs sprites from texture set 0 and
 * starts periodic flipping. The public increment and decrement methods move three wrapping indices
 * (face set, legs set and cloth) and swap the shown sprite or the active cloth.
 * ValidateCharacterCreation saves those three indices, starts a 0.5 s transition centred on the
 * face and loads sceneToLoad 0.6 s later.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterCreationManager : MonoBehaviour
{
    public CharacterCreationScriptableObject faceTextureSets;
    /// <summary>
    /// Picks which sprite inside each face set is shown; the same index is kept when the set
    /// changes, so every set's sprites list needs an entry at it.
    /// </summary>
    public int faceToShowIndex;

    [Space]
    public CharacterCreationScriptableObject legsTextureSets;
    /// <summary>
    /// Same role for the legs sets: every legs set's sprites list needs an entry at this index.
    /// </summary>
    public int legsToShowIndex;

    [Space]
    public CharacterCreationPrefabsScriptableObject clothPrefabs;
    public int clothToShowIndex;

    [Space]
    public SpriteRenderer faceSpriteRenderer;
    public SpriteRenderer legsSpriteRenderer;
    public Transform clothParentTransform;

    [Space]
    public SteamAchievementsManager achievementsManager;

    [Space]
    public SceneReference sceneToLoad;

    /// index of textures TExtureSet to take from for face sprite
    private int _faceTextureSetIndex;

    /// index of textures TExtureSet to take from for legs sprite
    private int _legsTextureSetIndex;

    /// index in _clothPrefabs for the prefab to activate
    private int _clothPrefabIndex;

    private SaveDataManager _saveDataManager;
    /// used to set transition target position to face position for transition animation
    private SceneTransitionManager _sceneTransitionManager;
    
    /// <summary>
    /// Holds one instance per prefabsList entry, in the same order, so _clothPrefabIndex points to
    /// the same item in both lists.
    /// </summary>
    private readonly List<GameObject> _clothPrefabs = new List<GameObject>();
    
    private void Awake()
    {
        // Runs before anything else because it fills _clothPrefabs, which every cloth index method
        // reads.
        InstantiateClothPrefabs();
        
        // set initial sprite in inspector
        faceSpriteRenderer.sprite = faceTextureSets.texturesList[_faceTextureSetIndex].sprites[faceToShowIndex];
        // The private set indices start at 0, so the first texture set is shown until an increment
        // or decrement runs.
        legsSpriteRenderer.sprite = legsTextureSets.texturesList[_legsTextureSetIndex].sprites[legsToShowIndex];

        // flip character after 3 seconds, then every 7.5 seconds
        InvokeRepeating(nameof(ToggleFaceFlip), 3f, 7.5f);
    }

    /// check achievements with last completed chapter number saved in data
    private void CheckAchievementStatus()
    {
        // Returns before touching save data when no achievements manager is assigned. A saved
        // value of 1 or 17 unlocks nothing, 16 unlocks CANNOT_SAY_GOODBYE, and any value from 2 to
        // 15 unlocks GLOW_UP.
        if (achievementsManager == null)
        {
            return;
        }
        
        _saveDataManager = SaveDataManager.Instance;
        var chapterSaveData = _saveDataManager.CheckSavedInt("LastChapterCompleted");

        // if first load "LastChapterCompleted" doesn't exist yet, return early
        if (chapterSaveData == null)
        {
            return;
        }

        // + last chapter completed is stored
        var lastCompletedChapterNumber = chapterSaveData.GetValueOrDefault();

        // if first chapter (1) or beyond chapter 16, return early
        if (lastCompletedChapterNumber <= 1 || lastCompletedChapterNumber > 16)
        {
            return;
        }

        // chapter 16 completed
        if (lastCompletedChapterNumber is 16)
        {
            // The id is set before calling UnlockAchievement, which takes no argument, and the
            // return stops GLOW_UP from also being unlocked for 16.
            achievementsManager.SetAchievementId("CANNOT_SAY_GOODBYE");
            achievementsManager.UnlockAchievement();
            return;
        }
        
        // chapters 2 to 15 completed
        achievementsManager.SetAchievementId("GLOW_UP");
        achievementsManager.UnlockAchievement();
    }
    
    // debug
    [ContextMenu("Cycle Face Expressions")]
    private void CycleFaceExpressions()
    {
        // Wraps over the number of required texture types, not the sprite count: with 3 types,
        // index 2 becomes Repeat(3, 3) = 0. Each set's sprites list must hold at least that many
        // entries.
        faceToShowIndex = (int)Mathf.Repeat(faceToShowIndex + 1, faceTextureSets.requiredTextureTypes.Count);
        faceSpriteRenderer.sprite = faceTextureSets.texturesList[_faceTextureSetIndex].sprites[faceToShowIndex];
    }
    
    [ContextMenu("Flip Face")]
    private void ToggleFaceFlip()
    {
        // Both flags toggle together, so face and legs stay mirrored in step as long as they start
        // out equal.
        faceSpriteRenderer.flipX = !faceSpriteRenderer.flipX;
        legsSpriteRenderer.flipX = !legsSpriteRenderer.flipX;
    }
    
    private void InstantiateClothPrefabs()
    {
        // An empty prefabsList leaves _clothPrefabs empty, and activating index 0 afterwards then
        // throws.
        foreach (var clothPrefab in clothPrefabs.prefabsList.Select(prefab =>
                     Instantiate(prefab, clothParentTransform.transform)))
        {
            // Each copy starts inactive, so only the selected one is shown.
            clothPrefab.SetActive(false);
            
            clothPrefab.transform.localPosition = Vector3.zero;
            // Sets the world rotation, not the local one, so a rotated clothParentTransform does
            // not rotate the cloth at spawn time.
            clothPrefab.transform.rotation = Quaternion.identity;
            
            _clothPrefabs.Add(clothPrefab);
        }
        
        // activate first one 
        _clothPrefabs[_clothPrefabIndex].SetActive(true);
    }
    
    /// for buttons or debug test
    public void IncrementFaceTextureIndex()
    {
        // Mathf.Repeat wraps in both directions: with 4 sets, 3 + 1 becomes 0 and 0 − 1 becomes
        // Repeat(−1, 4) = 3. The sprite keeps the current faceToShowIndex.
        _faceTextureSetIndex = (int)Mathf.Repeat(_faceTextureSetIndex + 1, faceTextureSets.texturesList.Count);
        faceSpriteRenderer.sprite = faceTextureSets.texturesList[_faceTextureSetIndex].sprites[faceToShowIndex];
    }
    
    public void DecrementFaceTextureIndex()
    {
        _faceTextureSetIndex = (int)Mathf.Repeat(_faceTextureSetIndex - 1, faceTextureSets.texturesList.Count);
        faceSpriteRenderer.sprite = faceTextureSets.texturesList[_faceTextureSetIndex].sprites[faceToShowIndex];
    }
    
    public void IncrementLegsTextureIndex()
    {
        // Wraps the same way as the face methods, over legsTextureSets.texturesList.Count.
        _legsTextureSetIndex = (int)Mathf.Repeat(_legsTextureSetIndex + 1, legsTextureSets.texturesList.Count);
        legsSpriteRenderer.sprite = legsTextureSets.texturesList[_legsTextureSetIndex].sprites[legsToShowIndex];
    }
    
    public void DecrementLegsTextureIndex()
    {
        _legsTextureSetIndex = (int)Mathf.Repeat(_legsTextureSetIndex - 1, legsTextureSets.texturesList.Count);
        legsSpriteRenderer.sprite = legsTextureSets.texturesList[_legsTextureSetIndex].sprites[legsToShowIndex];
    }
    
    public void IncrementClothPrefabIndex()
    {
        // The old instance is deactivated before the index moves, so one cloth stays active; the
        // count comes from prefabsList, which matches _clothPrefabs one to one.
        _clothPrefabs[_clothPrefabIndex].SetActive(false);
        _clothPrefabIndex = (int)Mathf.Repeat(_clothPrefabIndex + 1, clothPrefabs.prefabsList.Count);
        _clothPrefabs[_clothPrefabIndex].SetActive(true);
    }
    
    public void DecrementClothPrefabIndex()
    {
        _clothPrefabs[_clothPrefabIndex].SetActive(false);
        _clothPrefabIndex = (int)Mathf.Repeat(_clothPrefabIndex - 1, clothPrefabs.prefabsList.Count);
        _clothPrefabs[_clothPrefabIndex].SetActive(true);
    }
    
    public void ValidateCharacterCreation()
    {
        _saveDataManager = SaveDataManager.Instance;
        
        // Only the set and cloth indices are saved; faceToShowIndex and legsToShowIndex are not.
        _saveDataManager.AddValue("PLAYER_FACE", _faceTextureSetIndex, false);
        _saveDataManager.AddValue("PLAYER_LEGS", _legsTextureSetIndex, false);
        _saveDataManager.AddValue("PLAYER_CLOTH", _clothPrefabIndex, false);

        _sceneTransitionManager = SceneTransitionManager.Instance;
        _sceneTransitionManager.SetPinholeCentre(faceSpriteRenderer.transform.position);
        // fadeTime is assigned before ToggleFade(true) and stays at 0.5 on the shared instance
        // afterwards; the 0.6 s Invoke delay leaves 0.1 s beyond it before the load.
        _sceneTransitionManager.fadeTime = 0.5f;
        _sceneTransitionManager.ToggleFade(true);
        Invoke(nameof(LoadScene), 0.6f);
    }
    
    /// <summary>
    /// Invoked by name from ValidateCharacterCreation; it passes the SceneReference itself rather
    /// than its path.
    /// </summary>
    private void LoadScene()
    {
        LevelManager.Instance.LoadScene(sceneToLoad, true);
    }
}
