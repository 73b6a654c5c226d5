/*
 * Holds per-door end-of-level settings for a scene. Awake registers the first instance as the
 * static Instance. Start, on that instance only, replaces each door's isLocked with a saved value
 * when one exists. In the editor, OnValidate keeps at least one door entry and sizes every door's
 * tile list to numberOfEndOfLevelTiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Serialization;

public class SetupEndOfLevelConditions : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later instances leave it pointing at the first one.
    /// </summary>
    public static SetupEndOfLevelConditions Instance;
    
    [Serializable]
    public class EndOfLevelOverrideParams
    {
        public Vector2Int DoorCoords;
        
        public SceneReference levelToLoad;
        
        //Lock options
        [FormerlySerializedAs("lockState")] public bool isLocked;
        
        /// <summary>
        /// OnValidate keeps this list at numberOfEndOfLevelTiles entries.
        /// </summary>
        public List<Vector2Int> EndOfLevelTileCoords = new List<Vector2Int>();
    }
    
    [FormerlySerializedAs("endOfLevelOverrideParams")] public List<EndOfLevelOverrideParams> multiDoorsOverride = new List<EndOfLevelOverrideParams>();
    
    [Range(1, 6)]
    public int numberOfEndOfLevelTiles = 1;

    void Awake()
    {
        //singleton functionality
        if (Instance != null)
        {
            Debug.Log("There are multiple SetupEndOfLevelConditions components in the scene, there should only be one.");
            // The duplicate stays in the scene but never becomes Instance.
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        //Skip if another instance exists already
        if (Instance != this)
        {
            // Duplicates do not load saved door state.
            return;
        }

        var sceneValue = SaveDataManager.Instance.CurrentSceneDataString();
        

        foreach (var desiredState in multiDoorsOverride)
        {
            // A Vector2Int of (3,5) prints as "(3, 5)", giving the key sceneValue + "_(3,
            // 5)_Door".
            var saveKey = sceneValue + "_" + desiredState.DoorCoords + "_Door";
            var savedIsLocked = SaveDataManager.Instance.CheckSavedBool(saveKey);
            // A null result means nothing was saved for this door, so the inspector value stays.
            if (savedIsLocked != null && desiredState.isLocked != (bool)savedIsLocked)
            {
                desiredState.isLocked = (bool)savedIsLocked;
            }
        }
    }

    private void OnValidate()
    {
        if (multiDoorsOverride.Count < 1)
        {
            multiDoorsOverride.Add(new EndOfLevelOverrideParams());
        }
        
        foreach (var doorOverride in multiDoorsOverride)
        {
            if (doorOverride.EndOfLevelTileCoords.Count < numberOfEndOfLevelTiles)
            {
                // Padding entries are default (0,0); for example, a count of 1 with a target of 3
                // adds two of them.
                var finalArray = new Vector2Int[numberOfEndOfLevelTiles - doorOverride.EndOfLevelTileCoords.Count];
                doorOverride.EndOfLevelTileCoords.AddRange(finalArray);
            }
            else if (doorOverride.EndOfLevelTileCoords.Count > numberOfEndOfLevelTiles)
            {
                // Trims from the end, keeping the first numberOfEndOfLevelTiles coordinates.
                doorOverride.EndOfLevelTileCoords.RemoveRange(numberOfEndOfLevelTiles, (doorOverride.EndOfLevelTileCoords.Count - numberOfEndOfLevelTiles));
            }
        }
            
    }
}
