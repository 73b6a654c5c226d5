/*
 * Tile that marks itself a grid limit whatever the camera or padding.
 */
using UnityEngine;

public class GridLimitTile : Tile
{
    public override void CheckIfGridLimit(Camera cam, float padding)
    {
        isGridLimit = true;
    }
}
