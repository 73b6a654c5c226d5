/*
 * Holds the level's tile lists as a scene-wide singleton and answers position queries against
 * them. It also tracks whether the board is settled. Path generation on the GameStateManager sets
 * the flag false. RefreshTiles refreshes every tile, optionally checks camera-based grid limits
 * and warns about stacked tiles, then either sets the flag true or calls the settled listeners
 * directly. CheckTilesAreSettled fires on every assignment of TilesAreSettled, even when the value
 * is unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TileManager : MonoBehaviour
{
    public static TileManager Instance;

    public List<Tile> allTiles = new List<Tile>();
    public List<ImmovableTile> immovableTiles = new List<ImmovableTile>();

    public ObstacleMeshCreator obstacleMeshCreator;
    public GridVisualiser obstacleVisualiser;

    public Vector2Int gridSize;

    [Space] public bool updateGridLimitsContinuously = false;

    [Space] public bool useCameraForGridLimits;
    [Range(0f, 0.5f)] public float paddingFrameInset = 0.1f;

    public delegate void TilesAreSettledDelegate(bool settled);

    public event TilesAreSettledDelegate CheckTilesAreSettled;

    private bool _internal_tilesAreSettled;

    public bool TilesAreSettled
    {
        get => _internal_tilesAreSettled;
        private set
        {
            _internal_tilesAreSettled = value;

            CheckTilesAreSettled?.Invoke(value);
        }
    }

    private Camera _camera;

    private readonly HashSet<Vector3> _checkForDoublesHashset = new HashSet<Vector3>();

    private void Awake()
    {
        if (Instance != null)
        {
            Debug.LogError("There are multiple instances of TileManager, this is not supported!");
            // A second instance logs an error and does not replace the first, but stays in the
            // scene.
            return;
        }

        Instance = this;

        _camera = Camera.main;

        // These run 0.1 s and 0.2 s after Awake, so grid limits are checked before the path
        // subscription is made.
        Invoke(nameof(CheckGridLimits), .1f);
        Invoke(nameof(SetupTilesSettledInvocation), .2f);
    }

    private void Update()
    {
        if (updateGridLimitsContinuously)
        {
            CheckGridLimits();
        }
    }

    /// <summary>
    /// Each new path marks the board unsettled; the cast throws InvalidCastException if
    /// InteractionManager.Instance is not a GameStateManager.
    /// </summary>
    private void SetupTilesSettledInvocation()
    {
        ((GameStateManager) InteractionManager.Instance).OnPathHasBeenGenerated += _ => { TilesAreSettled = false; };
    }

    private void CheckGridLimits()
    {
        if (!useCameraForGridLimits) return;

        foreach (var tile in allTiles)
        {
            tile.CheckIfGridLimit(_camera, paddingFrameInset);
        }
    }

    public void BuildGhostTiles()
    {
        var empty = new GameObject("Ghost Tiles");

        foreach (var tile in allTiles)
        {
            foreach (var rand in tile.GetComponentsInChildren<InstantiateRandomPrefab>())
            {
                // DestroyImmediate removes the component from the source tile before the copy is
                // made, so the ghost cannot carry it.
                DestroyImmediate(rand);
            }
            
            foreach (var rand in tile.GetComponentsInChildren<RandomRotation>())
            {
                Destroy(rand);
            }

            // Ghosts sit 1000 units out on every axis under one shared "Ghost Tiles" object and
            // are linked back through tile.ghostTile.
            var ghostTile = Instantiate(tile, tile.tileTransform.position + Vector3.one * 1000,
                tile.tileTransform.rotation, empty.transform);
            ghostTile.name = tile.name + "- GHOST";

            ghostTile.isGhostTile = true;
            tile.ghostTile = ghostTile;
        }
    }

    public void RefreshTiles(bool updateEndOfTurnTriggers = true)
    {
        if (LineRendererManager.Instance != null)
            LineRendererManager.Instance.ClearLineRenderers();

        foreach (var tile in allTiles)
        {
            tile.RefreshData();

            if (!updateGridLimitsContinuously && useCameraForGridLimits)
            {
                tile.CheckIfGridLimit(_camera, paddingFrameInset);
            }
        }

        CheckForDoubles();

        // True stores the settled state and fires the event to all listeners; false leaves the
        // flag untouched and calls every listener except EndOfTurnTrigger instances.
        if (updateEndOfTurnTriggers)
        {
            TilesAreSettled = true;
        }
        else
        {
            UpdateEndOfTurnTriggers();
        }
    }

    private void UpdateEndOfTurnTriggers()
    {
        var methods = CheckTilesAreSettled?.GetInvocationList();

        if (methods == null) return;

        foreach (var method in methods)
        {
            // The exact type check still invokes subclasses of EndOfTurnTrigger; each other
            // listener is called by reflection with true.
            if (method.Target.GetType() != typeof(EndOfTurnTrigger))
            {
                method.Method.Invoke(method.Target, new object[] { true });
            }
        }
    }

    private void CheckForDoubles()
    {
        _checkForDoublesHashset.Clear();
        // HashSet.Add returns false for a position already seen, so FirstOrDefault stops at the
        // first tile sharing an exact transform position, and only that tile is reported.
        var doubleTile = allTiles.FirstOrDefault(tile => !_checkForDoublesHashset.Add(tile.transform.position));
        if (doubleTile != null)
        {
            Debug.LogWarning("Tile with shared location: " + doubleTile.name, doubleTile.gameObject);
        }
    }

    public Tile GetTileAtGridPosition(Vector3 gridPosition)
    {
        return allTiles.Find(t => t.gridPosition == gridPosition);
    }

    public Tile GetTileAtGridPosition(Vector2Int gridPosition)
    {
        // Cells are centred on half units, e.g. (2, 3) becomes (2.5, 0, 3.5); Find returns null
        // when nothing matches.
        var sanitizedPosition = new Vector3(gridPosition.x + .5f, 0, gridPosition.y + .5f);
        return allTiles.Find(t => t.gridPosition == sanitizedPosition);
    }

    public IEnumerable<ImmovableTile> GetImmovableTileAtGridPosition(Vector3 gridPosition)
    {
        return immovableTiles.FindAll(t => t.gridPosition == gridPosition);
    }

    public List<ImmovableTile> GetImmovableTileAtGridPosition(Vector2Int gridPosition)
    {
        var sanitizedPosition = new Vector3(gridPosition.x + .5f, 0, gridPosition.y + .5f);
        return immovableTiles.FindAll(t => t.gridPosition == sanitizedPosition);
    }

    public Tile GetTileClosestToPosition(Vector3 position)
    {
        Tile closestTile = null;
        var closestDistance = float.MaxValue;

        foreach (var tile in allTiles)
        {
            // Uses the stored grid position, while the RealTime variant measures the live
            // transform; ties keep the earlier tile, and an empty list yields null.
            var distance = Vector3.Distance(tile.gridPosition, position);

            if (distance < closestDistance)
            {
                closestTile = tile;
                closestDistance = distance;
            }
        }

        return closestTile;
    }

    public Tile GetTileClosestToPositionRealTime(Vector3 position)
    {
        Tile closestTile = null;
        var closestDistance = float.MaxValue;

        foreach (var tile in allTiles)
        {
            var distance = Vector3.Distance(tile.tileTransform.position, position);

            if (distance < closestDistance)
            {
                closestTile = tile;
                closestDistance = distance;
            }
        }

        return closestTile;
    }

    public Vector3 WorldToGrid(Vector3 input)
    {
        // Clamps x to 0..gridSize.x and z to 0..gridSize.y and drops y, e.g. (-3, 5, 12) with
        // gridSize (10, 10) gives (0, 0, 10).
        return new Vector3(
            Mathf.Abs(Mathf.Clamp(input.x, 0, gridSize.x)),
            0,
            Mathf.Abs(Mathf.Clamp(input.z, 0, gridSize.y))
        );
    }

    public static Vector3 AlignVector3(Vector3 input)
    {
        var result = new Vector3(
            Mathf.RoundToInt(input.x),
            0,
            Mathf.RoundToInt(input.z));

        // Shifts the rounded value half a unit toward the input, giving the cell centre: 2.3
        // rounds to 2 and becomes 2.5, 2.7 rounds to 3 and becomes 2.5, and a whole 3 becomes 3.5.
        if (input.x - result.x < 0)
        {
            result.x -= .5f;
        }
        else
        {
            result.x += .5f;
        }

        if (input.z - result.z < 0)
        {
            result.z -= .5f;
        }
        else
        {
            result.z += .5f;
        }

        return result;
    }
}
