using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MirrorAntagonist : MonoBehaviour {
    public float lerpToClosestTileSpeed = 0.1f;
    
    public bool mirrorXAxisMovement = true;
    public bool mirrorZAxisMovement = true;
    private Vector3 _mirrorAxis = new Vector3(1, 0, 1);
    
    [HideInInspector] public bool initialized = false;
    [HideInInspector] public PlayerTile playerTile;
    private Vector3 _prevPlayerPosition;
    private Transform _thisTransform;
    
    /// <summary>
    /// Start waits 0.125 s before looking up the player. Update idles until initialized is set. A
    /// PlayerTile must exist in allTiles, or the next line throws.
    /// </summary>
    private IEnumerator Start() {
        yield return new WaitForSeconds(0.125f);

        playerTile = TileManager.Instance.allTiles.FirstOrDefault(tile => tile is PlayerTile) as PlayerTile;
        _prevPlayerPosition = playerTile.tileTransform.position;
        _thisTransform = transform;
        
        SetupMirrorAxis();
        
        initialized = true;
    }

    private void SetupMirrorAxis() {
        // A value of -1 mirrors an axis and 1 copies it. With X mirrored, a player step of (1,0,0)
        // moves this (-1,0,0). Zero y means vertical motion is never copied.
        _mirrorAxis.x = mirrorXAxisMovement ? -1 : 1;
        _mirrorAxis.z = mirrorZAxisMovement ? -1 : 1;
        _mirrorAxis.y = 0;
    }

    private void Update() {
        if (playerTile == null || !initialized) {
            return;
        }

        MoveAntagonist();
    }

    private void MoveAntagonist() {
        var playerPosition = playerTile.tileTransform.position;
        var moveDelta = Vector3.Scale(playerPosition - _prevPlayerPosition, _mirrorAxis);
        var pos = _thisTransform.position;
        var closestCell = TileManager.AlignVector3(pos);
        
        // only move if player moved a single grid unit
        if (Mathf.Abs(moveDelta.magnitude) < 2f && IsNeighbourTileInDirectionMovable(pos + moveDelta, moveDelta)) {
            pos += moveDelta;
        }
        // Eases toward the centre of the cell it stands in every frame, so moves settle onto the
        // grid.
        pos = Vector3.Lerp(pos, closestCell, Time.deltaTime * lerpToClosestTileSpeed);
        
        _thisTransform.position = pos;
        // This is updated even when a step is refused, so a refused step is dropped and not
        // retried.
        _prevPlayerPosition = playerPosition;
    }

    private static bool IsNeighbourTileInDirectionMovable(Vector3 position, Vector3 direction) {
        bool movable = true;
        // The cell its leading edge, half a cell ahead of the moved position, would be in.
        var neighbourTile = TileManager.Instance.GetTileAtGridPosition(TileManager.AlignVector3(position + ToCardinalDirection(direction.normalized) * 0.5f));
        // The neighbour must be an empty cell (no tile); a grid limit is a tile, so it blocks too.
        if (neighbourTile != null) {
            movable = false;
        }
        return movable;
    }

    private static Vector3 ToCardinalDirection(Vector3 input) {
        // When |x| equals |z|, the z axis wins.
        if (Mathf.Abs(input.x) > Mathf.Abs(input.z)) {
            return Vector3.right * Mathf.Sign(input.x);
        }
        else {
            return Vector3.forward * Mathf.Sign(input.z);
        }
    }
}
