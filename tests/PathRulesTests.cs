/*
 * Checks the path-building rules on small maps loaded with LevelScene.Load, asserting on the
 * returned PathObject's tile list, startTile index and complete state. Several cases run through
 * both PathBuilder and PathBuilder_New, and the new builder's private picker is reached by
 * reflection. Later tests build PathObjects by hand from loose tiles to check
 * LimitedMovementPathHelper's bounds. The last test drives MomentumStateManager through the shared
 * PathManager and InteractionManager singletons, letting the host run frames until the state
 * returns to idle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PathRulesTests : EngineTest
{
    /// <summary>
    /// Shared five-row map; every test that uses it calls LevelScene.Load on it, so each gets a
    /// scene of its own.
    /// </summary>
    private static readonly string Square = Map("2,2,2,2,2", "2,1,1,1,2", "2,1,1,1,2", "2,3,1,1,2", "2,2,2,2,2");

    [Fact]
    public void PathBuilderRetriesFromTheNextTileThenGivesAnEmptyPath()
    {
        var scene = LevelScene.Load(Square);
        Tile centre = scene.TileAt(2, 2);

        // Marking the start CanMoveOnZAxis makes the builder give up on it for a rightward path:
        // the path must leave the centre out and start from the next tile along, (3, 2).
        centre.tileState = Tile.TileState.CanMoveOnZAxis;
        PathManager.PathObject retried = PathBuilder.BuildPath(centre, Vector2.right);
        Assert.DoesNotContain(centre, retried.path);
        Assert.Same(scene.TileAt(3, 2), retried.path[retried.startTile]);

        // The centre is made Movable again so that the failure below comes only from its
        // neighbours being Immovable, not from the start itself.
        centre.tileState = Tile.TileState.Movable;
        foreach (Tile tile in scene.TileManager.allTiles.Where(t => t != centre && !t.isGridLimit))
            tile.tileState = Tile.TileState.Immovable;
        PathManager.PathObject none = PathBuilder.BuildPath(centre, Vector2.right);
        // With nowhere to retry from, the result is an empty path with startTile -1 rather than
        // null.
        Assert.Empty(none.path);
        Assert.Equal(-1, none.startTile);
    }

    [Fact]
    public void AnEmptyCellAheadGoesStraightToTheQuarterTurn()
    {
        // Square with one cell of the fourth row changed.
        var scene = LevelScene.Load(Map("2,2,2,2,2", "2,1,1,1,2", "2,1,1,0,2", "2,3,1,1,2", "2,2,2,2,2"));
        Tile[] column = { scene.TileAt(2, 3), scene.TileAt(2, 2), scene.TileAt(2, 1) };

        // Both builders must return the vertical column through the start, in the order (2, 3),
        // (2, 2), (2, 1), rather than the rightward row.
        Assert.Equal(column, PathBuilder.BuildPath(scene.TileAt(2, 2), Vector2.right).path);
        Assert.Equal(column, PathBuilder_New.BuildPath(scene.TileAt(2, 2), Vector2.right).path);
    }

    [Fact]
    public void TheNewBuilderBuildsARowFromAPortalNotYetLinked()
    {
        var scene = LevelScene.Load(Map("2,2,2,2,2", "2,1,4,1,2", "2,1,5,1,2", "2,2,2,2,2"));

        PathManager.PathObject row = PathBuilder_New.BuildPath(scene.TileAt(2, 2), Vector2.right);

        // startTile indexes into path, and the new builder must put the start tile itself there
        // even before the portal has a link.
        Assert.Same(scene.TileAt(2, 2), row.path[row.startTile]);
    }

    [Fact]
    public void ASecondPassThatLoopsAfterAFullFirstPassGoesToTheRetry()
    {
        string limits = "2,2,2,2,2,2,2", row = "2,1,1,1,1,1,2";
        var scene = LevelScene.Load(Map(limits, row, row, row, "2,1,1,3,1,1,2", row, limits));
        // Rightward the start runs straight to the edge; leftward it can only go round this ring.
        var loop = new[] { new Vector2Int(3, 2), new Vector2Int(2, 2), new Vector2Int(2, 3), new Vector2Int(2, 4), new Vector2Int(3, 4), new Vector2Int(3, 3) };
        // Every tile off the ring and off row y = 2 is made Immovable, which leaves row 2 open to
        // the right and the six-tile ring open to the left.
        foreach (Tile tile in scene.TileManager.allTiles.Where(t => !t.isGridLimit && !loop.Contains(t.initialCoordinates) && t.initialCoordinates.y != 2))
            tile.tileState = Tile.TileState.Immovable;
        // Blocking (1, 2) stops a leftward run along row 2, so the second pass has only the ring
        // to follow.
        scene.TileAt(1, 2).tileState = Tile.TileState.Immovable;

        PathManager.PathObject path = PathBuilder.BuildPath(scene.TileAt(3, 2), Vector2.right);

        // The expected result is the looping path, listed from the start tile (3, 2) round the
        // ring in the order of loop.
        Assert.Equal(PathManager.PathObject.PathCompleteState.PathLooping, path.pathCompleteState);
        Assert.Equal(loop, path.path.Select(t => t.initialCoordinates));
    }

    /// <summary>
    /// Makes a tile-less PotentialPath whose breadcrumbs carry only directions, so the pickers are
    /// compared on direction and on the portal flag alone.
    /// </summary>
    private static PotentialPath Scored(bool hasPortal, params Vector3[] directions)
    {
        var path = new PotentialPath(null, 0, Vector3.zero, hasPortal);
        foreach (Vector3 direction in directions) path.breadcrumbs.Add(new PotentialPath.Breadcrumb(null, direction));
        return path;
    }

    [Fact]
    public void TheBestAlignedPathWinsUnlessAPortalPathWasFound()
    {
        PotentialPath turning = Scored(false, Vector3.right, Vector3.forward), straight = Scored(false, Vector3.right, Vector3.right);
        PotentialPath portal = Scored(true, Vector3.right, Vector3.forward, Vector3.forward);
        // The new builder's picker is private and static, hence NonPublic | Static; if it is
        // renamed, GetMethod returns null and Invoke throws.
        var pickNew = typeof(PathBuilder_New).GetMethod("GetPathClosestToPlayerDirection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        // Against Vector3.left the straight path must beat the turning one, yet a path with
        // hasPortal set wins even with more off-axis steps; the List and HashSet versions must
        // agree.
        Assert.Same(straight, PathBuilderHelper.GetPathClosestToPlayerDirection(new List<PotentialPath> { turning, straight }, Vector3.left));
        Assert.Same(portal, PathBuilderHelper.GetPathClosestToPlayerDirection(new List<PotentialPath> { straight, portal }, Vector3.left));
        Assert.Same(straight, pickNew.Invoke(null, new object[] { new HashSet<PotentialPath> { turning, straight }, Vector3.left }));
        Assert.Same(portal, pickNew.Invoke(null, new object[] { new HashSet<PotentialPath> { straight, portal }, Vector3.left }));
    }

    /// <summary>
    /// Loose tile outside any scene at grid position (x, 0, z), always moving right.
    /// </summary>
    private static Tile PathTile(float x, float z, Tile.TileState state = Tile.TileState.Movable)
    {
        var tile = Make<Tile>();
        tile.gridPosition = new Vector3(x, 0, z);
        tile.movementDirection = Vector3.right;
        tile.tileState = state;
        return tile;
    }

    [Fact]
    public void LimitedMovementStopsAtTheEndsAndTurnsAroundAnAxisTile()
    {
        var straight = new PathManager.PathObject
        {
            path = { PathTile(0, 0), PathTile(1, 0, Tile.TileState.CanMoveOnXAxis), PathTile(2, 0), PathTile(3, 0) }
        };
        // Four tiles along x with the axis-limited tile at index 1: true is returned, and each
        // bound sits 0.0025 inside -0.25 and 0.5.
        Assert.True(LimitedMovementPathHelper.ReturnLimitedMovementRange(straight, out float positive, out float negative));
        Assert.Equal(-0.25f + 0.0025f, negative, 5);
        Assert.Equal(0.5f - 0.0025f, positive, 5);

        var turning = new PathManager.PathObject
        {
            path = { PathTile(0, 0), PathTile(1, 0, Tile.TileState.CanMoveOnXAxis), PathTile(1, 1), PathTile(1, 2) }
        };
        // When the path turns onto z right after the axis-limited tile, the positive bound is
        // expected to be -0.0025.
        LimitedMovementPathHelper.ReturnLimitedMovementRange(turning, out positive, out negative);
        Assert.Equal(-0.0025f, positive, 5);

        var free = new PathManager.PathObject { path = { PathTile(0, 0), PathTile(1, 0) } };
        // Without any axis-limited tile the result is false, with the outs left at the widest
        // floats, float.MaxValue and float.MinValue.
        Assert.False(LimitedMovementPathHelper.ReturnLimitedMovementRange(free, out positive, out negative));
        Assert.Equal(float.MaxValue, positive);
        Assert.Equal(float.MinValue, negative);
    }

    [Fact]
    public void MomentumRoundsToWholeCellsAndABlockedPathEndsAtOnce()
    {
        var scene = LevelScene.Load(Square);
        // The cast assumes the host's InteractionManager is a GameStateManager, which gives access
        // to the scroll accumulator.
        var gameState = (GameStateManager)InteractionManager.Instance;
        PathManager.Instance.pathObject = PathBuilder.BuildPath(scene.TileAt(2, 2), Vector2.right);
        // 0.37 is expected to become 1/3 (0.333…) when momentum starts with zero velocity; that is
        // one cell's worth, which matches the shift checked below.
        gameState.SetAccumulatedScrollValue(0.37f);

        MomentumStateManager.EnterMomentumState(Vector2.zero);

        Assert.Equal(InteractionManager.InteractionState.momentum, gameState.movementState);
        Assert.Equal(1f / 3f, gameState.GetAccumulatedScrollValue(), 5);
        Assert.True(Host.RunUntil(() => gameState.movementState == InteractionManager.InteractionState.idle));
        // After idle, the tiles now at x = 1, 2, 3 of row 2 started at x = 3, 1, 2: the row moved
        // one cell right and its last tile wrapped round to the front.
        Assert.Equal(new[] { 3, 1, 2 }, new[] { 1, 2, 3 }.Select(x => scene.TileAt(x, 2).initialCoordinates.x));

        PathManager.Instance.pathObject = PathBuilder.BuildPath(scene.TileAt(2, 2), Vector2.right);
        PathManager.Instance.pathObject.pathCompleteState = PathManager.PathObject.PathCompleteState.PathBlocked;
        // A path marked PathBlocked ends momentum at once: even with a large velocity and no
        // frames run, the state is idle and the shared path is emptied.
        MomentumStateManager.EnterMomentumState(Vector2.right * 100);
        Assert.Equal(InteractionManager.InteractionState.idle, gameState.movementState);
        Assert.Empty(PathManager.Instance.pathObject.path);
    }
}
