/// <summary>
/// Computes a scroll direction value from a drag and the path's start tile. The drag becomes a
/// flattened world direction, which is compared with the directions from the start tile's previous
/// and next path tiles, with indices wrapping around the path. The result is a dot product whose
/// sign gives the direction, or 0 when the path has one tile or fewer. GameStateManager stores it
/// as scrollDirection.
/// </summary>
public static class UpdateScrollDirection_StartTile {
    public static float UpdateScrollDirection(UnityEngine.Vector2 deltaTranslation, UnityEngine.Camera camera) {
        if (PathManager.Instance.GetPathLength() <= 1) {
            return 0;
        }
        UnityEngine.Vector3 worldSpaceMovementDirection = GetWorldSpaceMovementDirection(deltaTranslation, camera);
        UnityEngine.Vector3 startTilePos =
            PathManager.Instance.pathObject.path[PathManager.Instance.pathObject.startTile].transform.position;

        return HandleNormalPath(worldSpaceMovementDirection, startTilePos);
    }

    /// <summary>
    /// Both vectors point from a neighbour to the start tile. prevDotProduct is positive for a drag
    /// away from the previous tile, and nextDotProduct is positive for a drag away from the next
    /// tile. Negating the latter gives both the same sign convention.
    /// </summary>
    static float HandleNormalPath(UnityEngine.Vector3 worldSpaceDirection, UnityEngine.Vector3 startTilePosition) {
        UnityEngine.Vector3 prevTilePosition =
            GetTilePositionFromIndex(PathManager.Instance.pathObject.startTile - 1);
        UnityEngine.Vector3 nextTilePosition =
            GetTilePositionFromIndex(PathManager.Instance.pathObject.startTile + 1);
        UnityEngine.Vector3 directionTowardsPrevTile = GetDirection(prevTilePosition, startTilePosition);
        UnityEngine.Vector3 directionTowardsNextTile = GetDirection(nextTilePosition, startTilePosition);

        float prevDotProduct = UnityEngine.Vector3.Dot(directionTowardsPrevTile, worldSpaceDirection);
        float nextDotProduct = UnityEngine.Vector3.Dot(directionTowardsNextTile, worldSpaceDirection);

        // when single tile gap encountered, pick the neighbour tile on the opposite side
        if (IsNeighbourFarFromStartTile(startTilePosition, nextTilePosition))
            return prevDotProduct;
        // A distant previous tile means the path breaks before the start, so only the next tile is
        // used.
        if (IsNeighbourFarFromStartTile(startTilePosition, prevTilePosition))
            return -nextDotProduct;

        // Otherwise the neighbour more in line with the drag decides: prev 0.2 and next -0.9
        // returns 0.9, taken from the next tile.
        if (IsNextTileTurningCorner(prevDotProduct, nextDotProduct))
            return prevDotProduct;
        return -nextDotProduct;
    }

    static bool IsNeighbourFarFromStartTile(UnityEngine.Vector3 startTilePosition,
        UnityEngine.Vector3 neighbourTilePosition,
        float minDistance = 1.01f) {
        // A neighbour more than 1.01 world units from the start tile counts as a gap.
        return UnityEngine.Vector3.Distance(startTilePosition, neighbourTilePosition) > minDistance;
    }

    static bool IsNextTileTurningCorner(float prevDotProduct, float nextDotProduct) {
        return UnityEngine.Mathf.Abs(prevDotProduct) > UnityEngine.Mathf.Abs(nextDotProduct);
    }

    static UnityEngine.Vector3 GetTilePositionFromIndex(int index) {
        // Mathf.Repeat wraps indices: with 6 tiles, -1 becomes 5 and 6 becomes 0.
        int idx = (int)UnityEngine.Mathf.Repeat(index, PathManager.Instance.pathObject.path.Count);

        return PathManager.Instance.pathObject.path[idx].transform.position;
    }

    static UnityEngine.Vector3 GetWorldSpaceMovementDirection(UnityEngine.Vector2 deltaTranslation,
        UnityEngine.Camera camera) {
        // The screen delta is rotated by the camera, then flattened onto the ground and
        // normalised, so only horizontal direction is compared.
        UnityEngine.Vector3 worldSpaceMovementDirection =
            camera.transform.TransformDirection(deltaTranslation.x, deltaTranslation.y, 0f);
        worldSpaceMovementDirection.y = 0;
        worldSpaceMovementDirection.Normalize();
        return worldSpaceMovementDirection;
    }

    static UnityEngine.Vector3 GetDirection(UnityEngine.Vector3 from, UnityEngine.Vector3 to, bool normalized = true) {
        UnityEngine.Vector3 direction = to - from;
        if (normalized)
            direction /= direction.magnitude;
        return direction;
    }
}
