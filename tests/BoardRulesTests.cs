/*
 * Unit tests of grid and state rules that need no loaded level: cell snapping, clamping world
 * positions into the grid, which directions each tile state allows, and the GameStateManager
 * events for path generation and scroll changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BoardRulesTests : EngineTest
{
    [Theory]
    [InlineData(2.3f, 7.7f, 2.5f, 7.5f)]
    [InlineData(2.5f, 3.5f, 2.5f, 3.5f)]
    [InlineData(-0.2f, 0f, -0.5f, 0.5f)]
    public void AlignVector3SnapsToCellCentres(float x, float z, float ax, float az)
    {
        // AlignVector3 floors x and z, adds 0.5 and drops y: 2.3 becomes 2.5 and 7.7 becomes 7.5,
        // while -0.2 floors to -1 and becomes -0.5.
        Assert.Equal(new Vector3(ax, 0, az), TileManager.AlignVector3(new Vector3(x, 4f, z)));
    }

    [Fact]
    public void WorldToGridClampsIntoTheGridAndDropsHeight()
    {
        var tileManager = Make<TileManager>();
        tileManager.gridSize = new Vector2Int(10, 10);

        // With a 10 by 10 grid, -3 clamps to 0 and 12 to 10, so the upper bound is gridSize
        // itself; y becomes 0.
        Assert.Equal(new Vector3(0, 0, 10), tileManager.WorldToGrid(new Vector3(-3, 5, 12)));
        Assert.Equal(new Vector3(2.5f, 0, 3.5f), tileManager.WorldToGrid(new Vector3(2.5f, 1, 3.5f)));
    }

    [Theory]
    [InlineData(Tile.TileState.Movable, true, true, true)]
    [InlineData(Tile.TileState.Immovable, false, false, false)]
    [InlineData(Tile.TileState.Raised, false, false, false)]
    [InlineData(Tile.TileState.CanMoveOnXAxis, true, false, false)]
    [InlineData(Tile.TileState.CanMoveOnZAxis, false, true, false)]
    public void CanMoveInDirectionFollowsTheTileState(Tile.TileState state, bool alongX, bool alongZ, bool diagonal)
    {
        // Movable allows x, z and diagonal moves, CanMoveOnXAxis only x, CanMoveOnZAxis only z,
        // and Immovable and Raised none.
        var tile = Make<Tile>();
        tile.tileState = state;

        Assert.Equal(alongX, tile.CanMoveInDirection(Vector3.left));
        Assert.Equal(alongZ, tile.CanMoveInDirection(Vector3.forward));
        Assert.Equal(diagonal && state == Tile.TileState.Movable, tile.CanMoveInDirection(new Vector3(1, 0, 1)));
    }

    [Fact]
    public void PathHasBeenGeneratedRaisesOnlyOnTrue()
    {
        var pathManager = Make<PathManager>();
        var gameState = Make<GameStateManager>();
        Host.Step();
        var seen = new List<PathManager.PathObject>();
        gameState.OnPathHasBeenGenerated += seen.Add;

        gameState.PathHasBeenGenerated = false;
        Assert.Empty(seen);

        // Setting true raises the event exactly once, passing the PathManager's pathObject;
        // setting false raises nothing.
        gameState.PathHasBeenGenerated = true;
        Assert.Same(pathManager.pathObject, Assert.Single(seen));
    }

    [Fact]
    public void ScrollDeltaIgnoresChangesInsideTheDeadBand()
    {
        var gameState = Make<GameStateManager>();
        var seen = new List<float>();
        gameState.OnScrollDeltaChanged += seen.Add;
        // ScrollDelta is non-public, so the test sets it through reflection.
        var scrollDelta = typeof(GameStateManager).GetProperty("ScrollDelta", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        scrollDelta.SetValue(gameState, 0.00005f);
        scrollDelta.SetValue(gameState, 0.5f);
        scrollDelta.SetValue(gameState, 0.50005f);

        // Only 0.5 is reported: 0.00005 from the start value and 0.50005 from 0.5 both fall inside
        // the dead band.
        Assert.Equal(new[] { 0.5f }, seen);
    }
}
