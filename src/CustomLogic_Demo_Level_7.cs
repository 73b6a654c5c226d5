/*
 * Carries out a level's scripted tile swaps and cutscene through TileManager, with components
 * fetched 0.1 s after Start. TriggerDirector binds the door animator track and plays the
 * PlayableDirector with interaction disabled. SwapDoorTile and SwapTomiTile exchange the world
 * positions of a fake tile and a real tile; the Tomi swap also refreshes the tiles and triggers
 * the real tile's text prompt. InvertRaiseTile flips a raise-tile listener. Every lookup uses LINQ
 * First, which throws if no tile matches.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

public class CustomLogic_Demo_Level_7 : MonoBehaviour
{
    private TileManager _tileManager;
    private PlayableDirector _playableDirector;

    private PlayerTile _sendakTile;
    
    public Vector2Int fakeDoorCoords;
    public Vector2Int realDoorCoords;

    /// <summary>
    /// Index, among the timeline's outputs, of the track that animates the door.
    /// </summary>
    public int doorAnimatorTrackIndex;
    
    [Space]
    public Vector2Int fakeTomiCoords;
    public Vector2Int realTomiCoords;

    [Space] 
    public Vector2Int raiseTileCoords;

    void Start()
    {
        Invoke(nameof(SetupComponents), 0.1f);
    }

    private void SetupComponents()
    {
        _tileManager = TileManager.Instance;
        _playableDirector = GetComponent<PlayableDirector>();
    }

    private void AssignCorrectDoorTileToDirector()
    {
        // Matches on initialCoordinates, whereas the swap methods match on gridPosition.
        var door = _tileManager.allTiles.First(tile => tile.initialCoordinates == fakeDoorCoords).GetComponent<Animator>();
        var asset = _playableDirector.playableAsset.outputs.ElementAt(doorAnimatorTrackIndex).sourceObject;
        // Rebinding the track to this Animator makes the timeline animate this door tile.
        _playableDirector.SetGenericBinding(asset, door);
    }

    public void InvertRaiseTile()
    {
        var raiseTile = _tileManager.immovableTiles
            .First(immovable => immovable.startCoords == raiseTileCoords).GetComponent<RaiseTileListener>();
        // Toggles on each call, so two calls restore the original value.
        raiseTile.invertValue = !raiseTile.invertValue;
    }

    public void SwapTomiTile()
    {
        // gridPosition holds cell centers, so coordinates (2, 3) are matched as (2.5, 0, 3.5);
        // Vector3 == compares within a small tolerance.
        var fakeTomi = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(fakeTomiCoords.x + 0.5f, 0, fakeTomiCoords.y + 0.5f));
        var realTomi = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(realTomiCoords.x + 0.5f, 0, realTomiCoords.y + 0.5f));

        var originalFakeTomiPosition = fakeTomi.tileTransform.position;
        var originalRealTomiPosition = realTomi.tileTransform.position;
        
        fakeTomi.tileTransform.position = originalRealTomiPosition;
        realTomi.tileTransform.position = originalFakeTomiPosition;

        // The refresh comes after both moves and before the prompt fires; SwapDoorTile makes the
        // same kind of swap without it.
        _tileManager.RefreshTiles(true);
        
        realTomi.GetComponent<TextPrompt>().TriggerEventsManually();
    }
    
    public void SwapDoorTile()
    {
        var fakeDoor = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(fakeDoorCoords.x + 0.5f, 0, fakeDoorCoords.y + 0.5f));
        var realDoor = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(realDoorCoords.x + 0.5f, 0, realDoorCoords.y + 0.5f));

        var originalFakeDoorPosition = fakeDoor.tileTransform.position;
        var originalRealDoorPosition = realDoor.tileTransform.position;
        
        fakeDoor.tileTransform.position = originalRealDoorPosition;
        realDoor.tileTransform.position = originalFakeDoorPosition;
    }

    [ContextMenu("Trigger Director")]
    public void TriggerDirector()
    {
        // The binding is set just before Play, so the timeline drives the door tile found at that
        // moment.
        AssignCorrectDoorTileToDirector();
        InputManager.Instance.AllowInteract = false;
        _playableDirector.Play();
    }
}
