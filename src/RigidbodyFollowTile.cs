using System.Linq;
using UnityEngine;

/// <summary>
/// The rigidbody component is a physics solver also, so does not support physics collision objects smoothly following
/// tiles. We can simulate this however by setting the rigidbodies position manually to that of the tile itself, since
/// everything is sticky in Edgeworld.
/// Typically attached to The Life of Dave level pickups to make the game feel a lot nicer.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class RigidbodyFollowTile : MonoBehaviour {
    public Vector2Int tileStartCoords;
    public Vector3 offset;
    private Rigidbody _rigidbody;
    private Tile _tile;

    // Start is called before the first frame update
    void Start() {
        //Delay otherwise _tile is a ghost tile!
        Invoke(nameof(InitializeTile), 0.05f);
        _rigidbody = GetComponent<Rigidbody>();
        
    }

    /// <summary>
    /// Looks up the tile by initialCoordinates. If no tile matches, or the match is a ghost tile,
    /// _tile stays null, this is not retried, and FixedUpdate does nothing.
    /// </summary>
    void InitializeTile() {
        //Get tile under coords
        Tile tile = TileManager.Instance.allTiles.FirstOrDefault(tiles => tiles.initialCoordinates == tileStartCoords);

        if (tile != null && !tile.isGhostTile) _tile = tile;
    }

    private void FixedUpdate() {
        if (_tile == null) return;
        // Set on each physics step so the body tracks the tile plus offset.
        _rigidbody.position = _tile.transform.position + offset;
    }
}
