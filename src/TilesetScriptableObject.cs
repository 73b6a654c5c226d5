/*
 * Tileset asset, created from the asset menu, that adds references to three further tilesets on
 * top of BaseTileset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Tileset", menuName = "The Other Side/Tilesets/New Tileset")]
public class TilesetScriptableObject : BaseTileset
{
    [Header("Default Tilesets")]
    public BaseTileset defaultTiles;
    public BaseTileset multiTileObstacles;
    public BaseTileset multiTileDetails;
}
