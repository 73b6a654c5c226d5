/*
 * Scripts a tutorial level in which three grid holes are replaced by other tiles. Each public
 * Replace method starts a coroutine that plays the hole's animation, swaps the world positions of
 * the hole tile and its replacement, and refreshes the TileManager. Player interaction is disabled
 * while any of the three sequences runs and comes back only when all of them have finished. The
 * door and circle sequences can finish in either order. The door's end-of-level trigger points at
 * the circle's goal tile only once the circle is complete, and points at (100, 100, 100) before
 * that.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class CustomLogic_Demo_Tutorial : MonoBehaviour
{
    public Vector2Int triangleHoleCoords;
    public Vector2Int circleHoleCoords;
    public Vector2Int squareHoleCoords;
    /// <summary>
    /// Grid coordinates are converted to tile centres as (x + 0.5, 0, y + 0.5); the default (13, 0)
    /// matches gridPosition (13.5, 0, 0.5).
    /// </summary>
    [Space] public Vector2Int sendakTileCoords = new (13, 0);
    public Vector2Int doorTileCoords;
    
    private TileManager _tileManager;
    
    /// <summary>
    /// These record which replacements have finished, so the door and circle sequences can link the
    /// trigger whichever one finishes last.
    /// </summary>
    private bool _circleComplete;
    private bool _squareComplete;
    /// <summary>
    /// There is one running flag per sequence, so that TryEnableInput can wait for all of them.
    /// </summary>
    private bool _doorCoroutineRunning;
    private bool _sendakCoroutineRunning;
    private bool _endOfLevelTileCoroutineRunning;

    private void Start()
    {
        // Initialization runs 0.1 s after Start. Until then _tileManager is null, and the Replace
        // coroutines cannot look up tiles.
        Invoke(nameof(Initialize), 0.1f);
    }

    private void Initialize()
    {
        _tileManager = TileManager.Instance;
        
        // Rearrange the EndOfLevelTile array once the Door spawns so that the Door spawns only after the conditions are met
        SetupEndOfLevelConditions.Instance.multiDoorsOverride[0].EndOfLevelTileCoords[0] = Vector2Int.one * 100;
    }

    public void ReplaceTriangleWithSendak()
    {
        StartCoroutine(SpawnSendak());
    }
    private IEnumerator SpawnSendak()
    {
        _sendakCoroutineRunning = true;
        InputManager.Instance.AllowInteract = false;
        
        // First throws if no immovable tile sits at the hole's centre.
        var triangleHoleAnim = _tileManager.immovableTiles.First(tile => tile.gridPosition == new Vector3(triangleHoleCoords.x + 0.5f, 0, triangleHoleCoords.y + 0.5f)).GetComponent<Animation>();
        triangleHoleAnim.Play();
        // Waits for the clip length minus one frame, so the swap happens about a frame before the
        // animation ends.
        yield return new WaitForSeconds(triangleHoleAnim.clip.length - Time.deltaTime);
        
        var sendakTile = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(sendakTileCoords.x + 0.5f, 0, sendakTileCoords.y + 0.5f));
        var triangleHoleTile = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(triangleHoleCoords.x + 0.5f, 0, triangleHoleCoords.y + 0.5f));

        var triangleHolePosition = triangleHoleTile.tileTransform.position;
        var sendakPosition = sendakTile.tileTransform.position;
        
        // Exchanging the two transforms puts the replacement tile on the hole and moves the hole
        // tile to the replacement's old spot.
        triangleHoleTile.tileTransform.position = sendakPosition;
        sendakTile.tileTransform.position = triangleHolePosition;

        // If the hole was selected, the selection moves to the tile that now occupies that spot.
        if (TileSelector.Instance.selectedTile == triangleHoleTile)
        {
            TileSelector.Instance.selectedTile = sendakTile;
        }
        
        _tileManager.RefreshTiles(true);
        
        _sendakCoroutineRunning = false;
        TryEnableInput();
        
        yield return null;
    }
    
    public void ReplaceSquareWithDoor()
    {
        StartCoroutine(SpawnDoor());
    }
    private IEnumerator SpawnDoor()
    {
        _doorCoroutineRunning = true;
        InputManager.Instance.AllowInteract = false;
        
        var squareHoleAnim = _tileManager.immovableTiles.First(tile => tile.gridPosition == new Vector3(squareHoleCoords.x + 0.5f, 0, squareHoleCoords.y + 0.5f)).GetComponent<Animation>();
        squareHoleAnim.Play();
        yield return new WaitForSeconds(squareHoleAnim.clip.length - Time.deltaTime);
        
        var doorTile = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(doorTileCoords.x + 0.5f, 0, doorTileCoords.y + 0.5f));
        var squareHoleTile = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(squareHoleCoords.x + 0.5f, 0, squareHoleCoords.y + 0.5f));

        var squareHolePosition = squareHoleTile.tileTransform.position;
        var doorPosition = doorTile.tileTransform.position;
        
        squareHoleTile.tileTransform.position = doorPosition;
        doorTile.tileTransform.position = squareHolePosition;

        // Records the door's new grid position, which is the square hole it was swapped onto.
        SetupEndOfLevelConditions.Instance.multiDoorsOverride[0].DoorCoords = squareHoleCoords;

        var endOfLevelInteractable = doorTile.GetComponent<EndOfLevelInteractable>();
        // Until the circle is complete, the trigger is (100, 100, 100). Once it is, the trigger is
        // the circle's centre.
        var endOfLevelCoords = _circleComplete ? new Vector3(circleHoleCoords.x + 0.5f, 0, circleHoleCoords.y + 0.5f) : Vector3.one * 100;
        // Reuses the first trigger slot if one exists, so repeated calls overwrite rather than
        // append.
        if (endOfLevelInteractable.endOfLevelTriggerCoords.Count > 0)
        {
            endOfLevelInteractable.endOfLevelTriggerCoords[0] = endOfLevelCoords;
        }
        else
        {
            endOfLevelInteractable.endOfLevelTriggerCoords.Add(endOfLevelCoords);
        }
        
        if (TileSelector.Instance.selectedTile == squareHoleTile)
        {
            TileSelector.Instance.selectedTile = doorTile;
        }
        
        _tileManager.RefreshTiles(true);
        
        _squareComplete = true;
        _doorCoroutineRunning = false;
        TryEnableInput();
        
        yield return null;
    }
    
    public void ReplaceCircleWithEndOfLevelTile()
    {
        StartCoroutine(SpawnEndOfLevelTile());
    }
    private IEnumerator SpawnEndOfLevelTile()
    {
        _endOfLevelTileCoroutineRunning = true;
        InputManager.Instance.AllowInteract = false;
        
        var circleTile = _tileManager.immovableTiles.First(tile => tile.gridPosition == new Vector3(circleHoleCoords.x + 0.5f, 0, circleHoleCoords.y + 0.5f));
        var anim = circleTile.GetComponent<Animation>();
        anim.Play();
        // Waits frame by frame for the full animation here, unlike the fixed-duration waits in the
        // other two sequences.
        while (anim.isPlaying)
            yield return new WaitForEndOfFrame();

        circleTile.tileType = ImmovableTile.TileType.GoalPosition;
        // If the door already exists, its first trigger is pointed at the new goal tile. It is
        // looked up at the square hole's coordinates, where SpawnDoor placed it.
        if (_squareComplete)
        {
            var doorTile = _tileManager.allTiles.First(tile => tile.gridPosition == new Vector3(squareHoleCoords.x + 0.5f, 0, squareHoleCoords.y + 0.5f));
            doorTile.GetComponent<EndOfLevelInteractable>().endOfLevelTriggerCoords[0] = new Vector3(circleHoleCoords.x + 0.5f, 0, circleHoleCoords.y + 0.5f);
        }
        
        _tileManager.RefreshTiles(true);
        
        _circleComplete = true;
        _endOfLevelTileCoroutineRunning = false;
        TryEnableInput();
        
        yield return null;
    }

    private void TryEnableInput()
    {
        // For example, if the door sequence ends while the circle sequence is still running, input
        // stays off until the circle one ends.
        if (!_doorCoroutineRunning && !_sendakCoroutineRunning && !_endOfLevelTileCoroutineRunning)
        {
            InputManager.Instance.AllowInteract = true;
        }
    }
}
