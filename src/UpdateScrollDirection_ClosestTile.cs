/// <summary>
/// Sets the GameStateManager's scroll direction to +1 or -1 from where a drag touches the path. It
/// projects the touch onto the ground plane, finds the nearest path position, and compares the
/// flattened drag direction with unit directions toward that position's neighbours. It leaves the
/// value unchanged when the active manager is not a GameStateManager, the path has one tile or
/// fewer, the ray misses the plane, or the drag is not clearly along the path.
/// </summary>
public static class UpdateScrollDirection_ClosestTile {
    public static void UpdateScrollDirection(UnityEngine.Vector2 touchLocation, UnityEngine.Vector2 deltaTranslation, UnityEngine.Camera camera) {
        GameStateManager manager = InteractionManager.Instance as GameStateManager;

        if (manager == null)
            return;

        if (PathManager.Instance.GetPathLength() <= 1) {
            return;
        }

        var xzPlane = new UnityEngine.Plane(UnityEngine.Vector3.up, UnityEngine.Vector3.zero);
        UnityEngine.Ray ray = camera.ScreenPointToRay(touchLocation);
        float hitDistance;
        bool planeHasBeenIntersected = xzPlane.Raycast(ray, out hitDistance);

        if (!planeHasBeenIntersected) {
            return;
        }
        UnityEngine.Vector3 hitPosition = ray.GetPoint(hitDistance);
        UnityEngine.Vector3 worldSpaceMovementDirection =
            camera.transform.TransformDirection(deltaTranslation.x, deltaTranslation.y, 0f);
        worldSpaceMovementDirection.y = 0;
        worldSpaceMovementDirection.Normalize();
        int closestTileIdx = -1;
        var closestDistance = float.MaxValue;
        // Linear scan for the path position nearest the hit; on a tie, the lower index is kept.
        for (var idx = 0; idx < PathManager.Instance.PathPositions().Length; idx++) {
            float distance = UnityEngine.Vector3.Distance(PathManager.Instance.PathPositions()[idx], hitPosition);
            if (distance < closestDistance) {
                closestDistance = distance;
                closestTileIdx = idx;
            }
        }
        UnityEngine.Vector3 startTilePos = PathManager.Instance.PathPositions()[closestTileIdx];

        float dotProduct;

        // At the first tile only the next neighbour exists. A drag toward it (dot above 0.5,
        // within about 60 degrees) scrolls +1; anything else gives -1.
        if (closestTileIdx == 0) {
            dotProduct = GetNeighbourPathNodeDot(closestTileIdx, 1, startTilePos, worldSpaceMovementDirection);
            manager.scrollDirection = dotProduct > 0.5f ? 1 : -1;

            return;
        }
        // The last tile mirrors this: a drag toward the previous tile gives -1.
        if (closestTileIdx == PathManager.Instance.PathPositions().Length - 1) {
            dotProduct = GetNeighbourPathNodeDot(closestTileIdx, -1, startTilePos, worldSpaceMovementDirection);
            manager.scrollDirection = dotProduct > 0.5f ? -1 : 1;

            return;
        }

        float prevDotProduct = GetNeighbourPathNodeDot(closestTileIdx, -1, startTilePos, worldSpaceMovementDirection);
        float nextDotProduct = GetNeighbourPathNodeDot(closestTileIdx, 1, startTilePos, worldSpaceMovementDirection);

        // Mid-path, both neighbours must line up clearly with the drag (absolute dot above 0.5).
        // If both point away, nothing changes. Otherwise the neighbour more in line with the drag
        // wins: prev 0.9 and next -0.9 gives -1.
        if (UnityEngine.Mathf.Abs(prevDotProduct) > 0.5f &&
            UnityEngine.Mathf.Abs(nextDotProduct) > 0.5f) {
            if (UnityEngine.Mathf.Sign(prevDotProduct) < 0 &&
                UnityEngine.Mathf.Sign(nextDotProduct) < 0) {
                return;
            }

            if (prevDotProduct > nextDotProduct) {
                manager.scrollDirection = -1;

                return;
            }

            manager.scrollDirection = 1;
        }
    }

    /// <summary>
    /// Unit vector from the nearest tile to the neighbour at the given offset, dotted with the
    /// movement direction; 1 means straight toward it.
    /// </summary>
    static float GetNeighbourPathNodeDot(int closestTileIdx, int valueToAddToIdx, UnityEngine.Vector3 startTilePos,
        UnityEngine.Vector3 movementDirection) {
        UnityEngine.Vector3 dirToNeighbourTilePos = PathManager.Instance.PathPositions()
            [closestTileIdx + valueToAddToIdx] - startTilePos;
        dirToNeighbourTilePos /= dirToNeighbourTilePos.magnitude;
        return UnityEngine.Vector3.Dot(dirToNeighbourTilePos, movementDirection);
    }

    static UnityEngine.Vector3 GetDirection(UnityEngine.Vector3 from, UnityEngine.Vector3 to, bool normalized = true) {
        UnityEngine.Vector3 direction = to - from;
        if (normalized)
            direction /= direction.magnitude;
        return direction;
    }
}
