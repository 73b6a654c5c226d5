/*
 * A base grid tile that keeps a movement state, a grid position and a ghost copy, and answers
 * neighbour queries for path building. A neighbour lookup finds the tile physically next to this
 * one, then asks it through the overridable ReturnTileToAdd which tile a path should actually use.
 * RefreshData snaps the tile to the grid and recomputes its grid position. CheckIfGridLimit marks
 * tiles near the screen or grid edge, and MatchGhostToTile copies the child layout onto the ghost.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class Tile : MonoBehaviour
{
    public Transform tileTransform;
    public enum TileState {  Movable, Immovable, Raised, CanMoveOnXAxis, CanMoveOnZAxis }
    public TileState tileState;
    public Vector3 movementDirection = Vector3.zero;
    public Vector3 gridPosition;
    public Vector2Int initialCoordinates;
    
    [HideInInspector] public TileState initialTileState;
    public Tile ghostTile;
    public bool isGhostTile;
    [Space] public bool drawDebugBounds;
    
    public bool drawObstacleMeshWhenLocked = true;

    [Space] public bool cannotBeGridLimit;
    public bool isGridLimit;

    [Space] public bool isOnPath;
    public bool isTeleporting;
    [HideInInspector]
    public int tileValueInTileset;

    protected virtual void OnEnable()
    {
        // Captures the state set up in the scene and caches the transform that the real-time
        // neighbour lookup reads.
        initialTileState = tileState;
        tileTransform = transform;
    }

    public class NeighbourTileData
    {
        public Tile startTile;
        public Tile tile;
        /// <summary>
        /// absoluteNeighbourTile is the tile physically next door, and tile is what its
        /// ReturnTileToAdd gave back. The two differ for a portal, and tile may be null.
        /// </summary>
        public Tile absoluteNeighbourTile;
        public Vector3 direction;
    }

    public NeighbourTileData GetNeighbourInDirection(Vector3 direction)
    {
        NeighbourTileData data = new NeighbourTileData() { startTile = this, direction = direction };
        // Uses the stored gridPosition, so the result reflects the last refresh, not where the
        // tile is drawn now.
        data.absoluteNeighbourTile = TileManager.Instance.GetTileAtGridPosition(gridPosition + direction);
        if(data.absoluteNeighbourTile != null)
            data.tile = data.absoluteNeighbourTile.ReturnTileToAdd(this, direction);

        return data;
    }
    

    public NeighbourTileData GetNeighbourInDirectionRealTime(Vector3 direction)
    {
        NeighbourTileData data = new NeighbourTileData() { startTile = this, direction = direction };
        // Searches by current world position instead, so it follows a tile that is moving.
        data.absoluteNeighbourTile = TileManager.Instance.GetTileClosestToPositionRealTime(tileTransform.position + direction);
        if (data.absoluteNeighbourTile != null)
            data.tile = data.absoluteNeighbourTile.ReturnTileToAdd(this, direction);
        return data;
    }

    public bool CanMoveInDirection(Vector3 direction)
    {
        // A diagonal with equal x and z, such as (1,0,1), fails both single-axis states; Immovable
        // and Raised never move.
        return tileState switch
            {
                TileState.Movable => true,
                TileState.CanMoveOnXAxis => Mathf.Abs(direction.x) > Mathf.Abs(direction.z), TileState.CanMoveOnZAxis => Mathf.Abs(direction.z) > Mathf.Abs(direction.x), _ => false
            };
    }

    public IEnumerable<NeighbourTileData> GetOrthogonalNeighbourTiles()
    {
        // Each lookup returns a new object, so the list holds four entries in forward, right,
        // back, left order, with tile null where nothing is found.
        var returnedTiles = new System.Collections.Generic.List<NeighbourTileData>();
        
        NeighbourTileData neighbourData = null;
            
        neighbourData = GetNeighbourInDirection(Vector3.forward);
        if (neighbourData != null) returnedTiles.Add(neighbourData);
            
        neighbourData = null;
        neighbourData = GetNeighbourInDirection(Vector3.right);
        if (neighbourData != null) returnedTiles.Add(neighbourData);
            
        neighbourData = null;
        neighbourData = GetNeighbourInDirection(Vector3.back);
        if (neighbourData != null) returnedTiles.Add(neighbourData);
            
        neighbourData = null;
        neighbourData = GetNeighbourInDirection(Vector3.left);
        if (neighbourData != null) returnedTiles.Add(neighbourData);

        return returnedTiles;
    }

    protected IEnumerable<NeighbourTileData> GetDiagonalNeighbourTiles()
    {
        var returnedTiles = new System.Collections.Generic.List<NeighbourTileData>();

        NeighbourTileData neighbourData = null;
            
        neighbourData = GetNeighbourInDirection(new Vector3(1,0,1));
        if (neighbourData != null) returnedTiles.Add(neighbourData);
            
        neighbourData = GetNeighbourInDirection(new Vector3(-1,0,1));
        if (neighbourData != null) returnedTiles.Add(neighbourData);
            
        neighbourData = GetNeighbourInDirection(new Vector3(-1,0,-1));
        if (neighbourData != null) returnedTiles.Add(neighbourData);
            
        neighbourData = GetNeighbourInDirection(new Vector3(1,0,-1));
        if (neighbourData != null) returnedTiles.Add(neighbourData);

        return returnedTiles;
    }

    protected virtual Tile ReturnTileToAdd(Tile previousTile, Vector3 direction)
    {
        // Plain tiles answer with themselves; overrides may return another tile or null.
        return this;
    }

    public virtual void RefreshData()
    {
        movementDirection = Vector3.zero;
        
        var t = transform;
        Vector3 pos = t.position;
        t.localScale = Vector3.one;

        // Snaps the position to the grid before converting it; the ghost is then parked 1000 units
        // away on every axis.
        pos = TileManager.AlignVector3(pos);
        transform.position = pos;

        gridPosition = (TileManager.Instance.WorldToGrid(pos));

        if (ghostTile == null) return;
        
        var tr = ghostTile.transform;
        tr.position = pos + Vector3.one * 1000;
        tr.localScale = Vector3.one;
    }

    public virtual void CheckIfGridLimit(Camera cam, float padding)
    {
        if (cannotBeGridLimit == true)
        {
            isGridLimit = false;
            return;
        }
        
        // Padding 0.2 on a 16:9 screen gives viewport margins of 0.1 horizontally and about 0.178
        // vertically.
        float paddingX = padding * 0.5f;
        float aspectRatio = (float) Screen.width / Screen.height;
        float paddingY = padding * 0.5f * aspectRatio;
        
        Vector2 viewportPos = cam.WorldToViewportPoint(gridPosition);

        // Cells outside 1 to size-1 are also limits: with gridSize.x 10, x values of 0 and 10
        // count.
        isGridLimit = viewportPos.x < paddingX ||
                      viewportPos.x > 1 - paddingX ||
                      viewportPos.y < paddingY ||
                      viewportPos.y > 1 - paddingY ||
                      gridPosition.x < 1 || gridPosition.x > TileManager.Instance.gridSize.x - 1 ||
                      gridPosition.z < 1 || gridPosition.z > TileManager.Instance.gridSize.y - 1;
    }

    public void MatchGhostToTile()
    {
        if (isGhostTile == true || tileState == TileState.Raised) return;

        // Children are paired by index in hierarchy order, inactive ones included, so the ghost
        // must have the same hierarchy shape.
        var tTransforms = transform.GetComponentsInChildren<Transform>(true).ToList();
        var gtTransforms = ghostTile.transform.GetComponentsInChildren<Transform>(true).ToList();

        for (var i = 0; i < tTransforms.Count; i++)
        {
            var tTransform = tTransforms[i];
            var gtTransform = gtTransforms[i];
            
            if (tTransform == transform) continue;
            if (gtTransform == ghostTile.transform) continue;
            
            // Reparents the ghost child under the ghost twin of the real child's parent before
            // copying the local values.
            var idx = tTransforms.IndexOf(tTransform.parent);
            if (idx > -1)
            {
                gtTransform.parent = gtTransforms[idx];
            }

            gtTransform.localPosition = tTransform.localPosition;
            gtTransform.localRotation = tTransform.localRotation;
            gtTransform.localScale = tTransform.localScale;
            gtTransform.gameObject.SetActive(tTransform.gameObject.activeSelf);
            
        }
    }

    public void SetTileState_Movable()
    {
        tileState = TileState.Movable;
        // Both setters ask the tile manager to refresh right after changing state.
        TileManager.Instance.RefreshTiles(true);
    }
    public void SetTileState_Immovable()
    {
        tileState = TileState.Immovable;
        TileManager.Instance.RefreshTiles(true);
    }

    private void OnDrawGizmos()
    {
        if (!drawDebugBounds) return;
        
        var transform = this.transform;
        var size = transform.lossyScale.x;

        Gizmos.color = Color.white;

        if (isGridLimit == true)
        {
            Gizmos.color = Color.red;
            // Grid-limit tiles get a red filled square at 75% size inside the white outline.
            Gizmos.DrawCube(transform.position, new Vector3(size * 0.75f, 0, size * 0.75f));
        }
            
        Gizmos.DrawWireCube(transform.position, new Vector3(size, 0, size));
    }
}
