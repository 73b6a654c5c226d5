/*
 * Non-moving tile component that converts its world position to a grid position through the tile
 * manager when Start runs, and holds inspector settings for type, coordinates, hollowness and
 * obstacle drawing.
 */
using System.Collections;
using UnityEngine;

public class ImmovableTile : MonoBehaviour
{
    public TileType tileType;
    public Vector2Int startCoords;
    public Vector3 gridPosition;
    public bool isHollow;

    [Space]
    public RaiseTileListener raiseTileListenerComponent;

    [HideInInspector]
    public int tileValueInTileset;

    public bool drawObstacleMesh = true;

    public virtual IEnumerator Start()
    {
        gridPosition = TileManager.Instance.WorldToGrid(transform.position);
        yield break;
    }

    public enum TileType
    {
        GoalPosition,
        Visual,
        Other
    }
}
