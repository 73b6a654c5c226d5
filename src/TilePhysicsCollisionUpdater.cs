/*
 * Makes tile physics colliders follow the tiles of the current path. Start schedules Initialize
 * 0.05 s later when enabled. Initialize moves each tile's TilePhysicsCollider child under one new
 * root object and records it with its tile in _colliderTransforms. Each FixedUpdate then copies
 * position, rotation and scale from every path tile to its recorded collider. Until Initialize
 * runs, the list is empty and nothing moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TilePhysicsCollisionUpdater : MonoBehaviour
{

    public bool enableTilePhysics = true;

    [Serializable]
    public class ColliderTransform
    {
        public readonly Transform transform;
        public readonly Rigidbody rigidBody;
        public readonly Tile associatedTile;

        public ColliderTransform(Transform transform, Tile associatedTile)
        {
            this.transform = transform;
            // Null when the collider transform has no Rigidbody; FixedUpdate then sets the
            // transform directly.
            rigidBody = this.transform.GetComponent<Rigidbody>();
            this.associatedTile = associatedTile;
        }
    }

    private List<ColliderTransform> _colliderTransforms = new List<ColliderTransform>();

    private void Start()
    {
        if (enableTilePhysics)
        {
            Invoke(nameof(Initialize), 0.05f);
        }
    }

    private void Initialize()
    {
        var colliderHolder = new GameObject("Tile Colliders").transform;
        foreach (var tile in TileManager.Instance.allTiles)
        {
            //Get the collider transform that is on the tile.
            var colliderTrans = tile.GetComponentInChildren<TilePhysicsCollider>()?.transform;
            if (colliderTrans != null)
            {
                // Once detached, the collider no longer inherits the tile's movement, so
                // FixedUpdate must drive it.
                colliderTrans.parent = colliderHolder;
                _colliderTransforms.Add(new ColliderTransform(colliderTrans, tile));
            }
        }
    }

    private void FixedUpdate()
    {
        if (PathManager.Instance.pathObject == null)
        {
            return;   
        }
        foreach (var tile in PathManager.Instance.pathObject.path)
        {
            // A linear search for each path tile; path tiles that have no recorded collider yield
            // null.
            var foundMatch = _colliderTransforms.FirstOrDefault((ColliderTransform colliderTransform) =>
            {
                return colliderTransform.associatedTile == tile;
            });
            if (foundMatch != null)
            {
                if (foundMatch.rigidBody != null)
                {
                    // Moving through the Rigidbody lets the physics step register the motion.
                    foundMatch.rigidBody.MovePosition(tile.tileTransform.position);
                    foundMatch.rigidBody.MoveRotation(tile.tileTransform.rotation);
                }
                else
                {
                    foundMatch.transform.SetPositionAndRotation(tile.tileTransform.position, tile.tileTransform.rotation);
                }
                // Scale is copied separately because MovePosition and MoveRotation carry no scale.
                foundMatch.transform.localScale = tile.tileTransform.localScale;
            }
        }
    }
}
