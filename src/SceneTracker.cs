using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

//Used to track scene order, and determine how the player tile should move upon scene load
//i.e. is the player moving forward through the main level? 
//     or are they re-visiting a scene object to obtain an item?
public class SceneTracker : MonoBehaviour
{
    /// <summary>
    /// Static, so these survive scene loads while each scene gets a new tracker.
    /// </summary>
    private static string CurrentLevel { get; set; }
    private static string PreviousLevel { get; set; }
    
    //Store potential previous level in case we return to the same scene
    private static string PotentialPreviousLevel { get; set; }
    
    [Serializable]
    public class VisitedSceneElement
    {
        public string levelReference;
        public Vector2Int doorCoords;

        public VisitedSceneElement(string levelReference, Vector2Int doorCoords)
        {
            this.levelReference = levelReference;
            this.doorCoords = doorCoords;
        }
        
    }

    private static readonly List<VisitedSceneElement> VisitedSceneElements = new();
    
    public List<SceneConnection> sceneConnections = new();
    [Serializable] public class SceneConnection
    {
        public SceneReference previousScene;
        public List<Vector2Int> newPlayerPositions;
    }
    private List<EndOfLevelInteractable> _doorsInScene;

    //Track the previous level when leaving scene
    private void OnDestroy()
    {
        // Recorded on leaving. The next scene's Start compares it with its own path to detect a
        // reload of the same scene.
        PotentialPreviousLevel = CurrentLevel;
        // Only a door with doorHasBeenOpened is recorded. If none was opened, e.g. on a restart,
        // nothing is added.
        var doorCoords = _doorsInScene.FirstOrDefault(doorInteractable => doorInteractable.doorHasBeenOpened)?.thisTile.initialCoordinates;
        if (doorCoords is null)
        {
            Debug.Log("couldn't add current scene to Visited Scenes List as the used door could not be found.");
            return;
        }
        VisitedSceneElements.Add(new VisitedSceneElement(CurrentLevel, doorCoords.Value));
    }
    
    // Check if new associated scene has been loaded, swap playerTile if so
    private IEnumerator Start()
    {
        CurrentLevel = SceneManager.GetActiveScene().path;

        //set previous level as previous level in case we returned to the same level
        if (PotentialPreviousLevel != CurrentLevel)
        {
            // On a reload of the same scene PreviousLevel is kept, so the player is placed as on
            // the first entry.
            PreviousLevel = PotentialPreviousLevel;
        }

        //if previous level is empty, try to fetch it from the save data
        if (string.IsNullOrEmpty(PreviousLevel))
        {
            // Static state is empty after a fresh launch, so the saved value is used, or "" when
            // there is none.
            PreviousLevel = SaveDataManager.Instance.CheckSavedString("SceneData_SceneTracker-PreviousLevel") ?? "";
        }

        //Find the SceneConnection that aligns with the level the player has come from
        var currentConnection = sceneConnections.FirstOrDefault(connection => connection.previousScene.ScenePath == PreviousLevel);

        yield return new WaitForSeconds(0.1f); //Wait for TileManager to fill allTiles list
        // Doors are gathered only after the wait, since they come from TileManager.allTiles.
        _doorsInScene = GetDoorsInScene();
        
        IterateThroughDoorsInScene();
        
        if (currentConnection != null)
        {
            Debug.Log("connection FOUND!");
            SwapPlayerTile(currentConnection.newPlayerPositions);
        }
        else
        {
            Debug.Log("connection is NULL. This is only acceptable at start of Chapter.");
        }
        //Save the previous level, in case player quits or restarts
        //We do this here, after it is used, to avoid complications with the scene changes writing over it unHelpfully
        SaveDataManager.Instance.AddValue("SceneData_SceneTracker-PreviousLevel", PreviousLevel);
    }

    private void IterateThroughDoorsInScene()
    {
        // Each door used before from this level is marked visited, matched by its initial
        // coordinates.
        foreach (var element in VisitedSceneElements.Where(element=>element.levelReference==CurrentLevel))
        {
            var endLevelInteractable = _doorsInScene.FirstOrDefault(endOfLevelInteractable => endOfLevelInteractable.thisTile.initialCoordinates == element.doorCoords);
            if (endLevelInteractable != null)
            {
                endLevelInteractable.MarkDoorVisited();
            }
        }
        
        //If for some reason we couldn't find the visited scene, we at least know we came from the previous level
        var usedEolInteractable = _doorsInScene.FirstOrDefault(endOfLevelInteractable=>endOfLevelInteractable.levelToLoad.ScenePath==PreviousLevel);
        // When no door leads to PreviousLevel, nothing more is marked or recorded.
        if (usedEolInteractable == null ) return;
        VisitedSceneElements.Add(new VisitedSceneElement(CurrentLevel, usedEolInteractable.thisTile.initialCoordinates));
        usedEolInteractable.MarkDoorVisited();
    }

    private static List<EndOfLevelInteractable> GetDoorsInScene()
    {
        // Ghost tiles, and tiles without a ghost tile, are skipped.
        var interactableList =  TileManager.Instance.allTiles.Select(tile=>new {tile, endOfLevelInteractable=tile.GetComponent<EndOfLevelInteractable>()})
            .Where(a=>!a.tile.isGhostTile && a.tile.ghostTile is not null && a.endOfLevelInteractable!=null)
            .Select(a=>a.endOfLevelInteractable);
        return interactableList.ToList();
    }

    //Swap player tile position
    private void SwapPlayerTile(IReadOnlyList<Vector2Int> newPlayerPositions)
    {
        // The type match is exact, so subclasses are not included. Tiles pair with
        // newPlayerPositions by index in allTiles order, so the order of the inspector list
        // matters.
        var playerTiles = TileManager.Instance.allTiles.Where(tile => (tile.GetType() == typeof(PlayerReflectionTile) || tile.GetType()== typeof(PlayerTile)) && !tile.isGhostTile && tile.ghostTile!=null).ToList();

        // A count mismatch stops before any tile moves.
        if (playerTiles.Count != newPlayerPositions.Count)
        {
            Debug.LogError("The number of Player tiles in the scene does not match the number of tiles to swap through the Scene Tracker. This will cause issues!", this);
            return;
        }

        bool tileSwapped = false;
        for (int i = 0; i < playerTiles.Count; i++)
        {
            var playerTile = playerTiles[i];
            var newPlayerPosition = newPlayerPositions[i];
            
            var targetTile = TileManager.Instance.allTiles.FirstOrDefault(tile => tile.initialCoordinates == newPlayerPosition);
            if (playerTile is null || targetTile is null)
            {
                Debug.LogError("Either the Player tile or the tile to swap with is missing, Swap set up with SceneTracker will not work.", this);
                // Tiles already swapped in earlier passes stay swapped, and RefreshTiles is not
                // called.
                return;
            }

            // Position and rotation are exchanged, so the target tile takes the player's old
            // place.
            var playerT = playerTile.transform;
            var targetT = targetTile.transform;

            //store current positions
            var oldPosition = playerT.position;
            var oldRotation = playerT.rotation;
            
            //Set new values to current player 
            playerT.position = targetT.position;
            playerT.rotation = targetT.rotation;

            //Set new values to target tile
            targetT.position = oldPosition;
            targetT.rotation = oldRotation;

            tileSwapped = true;
        }

        // Nothing is swapped only when both lists are empty.
        if (!tileSwapped) return;
        //Refresh tile list
        TileManager.Instance.RefreshTiles(true);
    }
}
