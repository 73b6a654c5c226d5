using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : EngineTest
{
    internal static readonly string ExampleMap = System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "level.tmx"));

    [Fact]
    public void LoadLevelBuildsTheBoardFromTheMap()
    {
        var scene = LevelScene.Load(Map("2,2,2,2,2", "2,1,3,7,2", "2,0,32,1,2", "2,2,2,2,2"),
            s => s.Bespoke.bespokeTile1 = (Tile)s.Prefabs["Tile"]);
        TileManager tiles = scene.TileManager;

        Assert.Equal(new Vector2Int(5, 4), tiles.gridSize);
        Tile player = scene.TileAt(2, 2);
        Assert.IsType<PlayerTile>(player);
        Assert.Equal(new Vector3(2.5f, 0, 2.5f), player.transform.position);
        Assert.Equal(new Vector3(2.5f, 0, 2.5f), player.gridPosition);
        Assert.Equal("x: 3, y: 2 - Tile", scene.TileAt(3, 2).name);
        Assert.Null(scene.TileAt(1, 1));
        Assert.Equal(18, tiles.allTiles.Count);
        ImmovableTile immovable = Assert.Single(tiles.immovableTiles);
        Assert.Equal(new Vector3(2.5f, 0, 1.5f), immovable.gridPosition);
        Assert.All(tiles.allTiles, t => Assert.Equal(t.transform.position + Vector3.one * 1000, t.ghostTile.transform.position));
        Assert.All(tiles.allTiles, t => Assert.True(t.ghostTile.isGhostTile));
        Assert.True(tiles.TilesAreSettled);
    }

    [Fact]
    public void DraggingARowShiftsItByWholeCells()
    {
        var scene = LevelScene.Load(ExampleMap);
        var states = new List<InteractionManager.InteractionState>();
        var settled = new List<bool>();
        InteractionManager.Instance.OnInteractionStateChanged += states.Add;
        scene.TileManager.CheckTilesAreSettled += settled.Add;

        Assert.True(scene.Drag(2, 3, Vector2.right));

        Assert.Equal(new[] { 5, 1, 2, 3, 4 }, Enumerable.Range(1, 5).Select(x => scene.TileAt(x, 3).initialCoordinates.x));
        Assert.IsType<PlayerTile>(scene.TileAt(3, 3));
        Assert.All(scene.TileManager.allTiles, t => Assert.Equal(TileManager.AlignVector3(t.transform.position), t.transform.position));
        Assert.Equal(new[] { InteractionManager.InteractionState.moving, InteractionManager.InteractionState.momentum, InteractionManager.InteractionState.idle }, states);
        Assert.True(settled.Last());
        Assert.Empty(PathManager.Instance.pathObject.path);
    }

    [Fact]
    public void APortalCarriesThePathThroughItsPartner()
    {
        var scene = LevelScene.Load(Map("2,2,2,2,2", "2,1,3,4,2", "2,2,2,2,2", "2,5,1,1,2", "2,2,2,2,2"));
        List<Vector2Int> path = null;
        ((GameStateManager)InteractionManager.Instance).OnPathHasBeenGenerated += p => path = p.path.Select(t => t.initialCoordinates).ToList();

        Assert.True(scene.Drag(1, 3, Vector2.right));

        Assert.Equal(new[] { new Vector2Int(1, 3), new Vector2Int(2, 3), new Vector2Int(2, 1), new Vector2Int(3, 1) }, path);
        Assert.IsType<PlayerTile>(scene.TileAt(2, 1));
        Assert.Equal(new Vector2Int(3, 1), scene.TileAt(1, 3).initialCoordinates);
        Assert.IsType<PortalTile>(scene.TileAt(3, 3));
    }

    [Fact]
    public void APortalWithoutAPartnerEndsTheSearchWithoutThrowing()
    {
        var scene = LevelScene.Load(Map("2,2,2,2,2", "2,1,3,4,2", "2,1,1,1,2", "2,2,2,2,2"));

        Assert.True(scene.Drag(2, 2, Vector2.right));

        Assert.DoesNotContain(Host.Errors, e => e.Contains("Exception"));
    }

    [Theory]
    [InlineData(Tile.TileState.Immovable)]
    [InlineData(Tile.TileState.Raised)]
    public void ImmovableAndRaisedTilesStayPut(Tile.TileState state)
    {
        var scene = LevelScene.Load(ExampleMap);
        Tile blocker = scene.TileAt(4, 3);
        blocker.tileState = state;

        scene.Drag(2, 3, Vector2.right);

        Assert.Same(blocker, scene.TileAt(4, 3));
    }

    [Fact]
    public void AnAxisLockedTileMovesOnlyAlongItsAxis()
    {
        var scene = LevelScene.Load(ExampleMap);
        Tile locked = scene.TileAt(4, 2);
        locked.tileState = Tile.TileState.CanMoveOnZAxis;

        scene.Drag(2, 2, Vector2.up);
        scene.Drag(4, 2, Vector2.right);

        Assert.Equal(4.5f, locked.transform.position.x);
    }

    [Fact]
    public void TheSelectorFollowsThePointerAndStepsWithTheGamepad()
    {
        var scene = LevelScene.Load(ExampleMap);
        scene.MoveCursor(scene.CellToScreen(4, 2));
        Host.Run(2);
        Assert.Same(scene.TileAt(4, 2), TileSelector.Instance.selectedTile);

        scene.PlayerInput.currentControlScheme = "Gamepad";
        TileSelector.Instance.selectedTile = scene.TileAt(1, 3);
        scene.PlayerInput.actions.FindAction("MovementDelta").Perform(Vector2.right);
        Host.Step();
        Assert.Same(scene.TileAt(2, 3), TileSelector.Instance.selectedTile);
        Host.RunFor(0.4f);
        Assert.Same(scene.TileAt(2, 3), TileSelector.Instance.selectedTile);
        Host.RunFor(0.15f);
        Assert.Same(scene.TileAt(3, 3), TileSelector.Instance.selectedTile);
        Host.RunFor(0.12f);
        Assert.Same(scene.TileAt(4, 3), TileSelector.Instance.selectedTile);
    }

    [Fact]
    public void ATapOnTheSelectedTileOpensItsPromptAndInputStaysOffWhileItIsOpen()
    {
        var scene = InteractableScenes.Load(Map("2,2,2,2,2", "2,1,1,1,2", "2,3,6,1,2", "2,2,2,2,2"),
            s => InteractableScenes.AddTile<TextPrompt>(s, 6, p => p.textStrings.Add(InteractableScenes.Block("Sign/Two"))));
        scene.Drag(1, 2, Vector2.right);

        scene.Tap(2, 1);

        Assert.Same(scene.TileAt(2, 1), TileSelector.Instance.selectedTile);
        Assert.True(InteractableInterfaceSystem.Instance.IsAnyWindowVisible());
        InputManager.Instance.AllowInteract = true;
        Assert.False(InputManager.Instance.AllowInteract);
    }
}
