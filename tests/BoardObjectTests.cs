/*
 * Exercises board objects inside small level scenes built from text maps: wiring, jigsaw puzzles,
 * tile swaps, conveyor belts, decorations, physics followers, obstacles, antagonists and event
 * triggers. Most tests load a scene with LevelScene.Load, whose callback sets up tile kinds and
 * scene objects. They then advance time with Host.RunFor, Host.Run or Host.Step, act through Drag,
 * Press and Release, and assert on tile cells, listener values and component state. Map strings
 * are listed from the top row down, so in a five-row map the second string is y=3. Most tests end
 * with NoErrors to require a clean log.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using static BoardObjectScenes;

public class BoardObjectWiringTests : EngineTest
{
    // Row y=2: power source (6), wire (7), output (8); the column of the wire can be dragged away.
    private static readonly string WireMap = Map(
        "2,2,2,2,2",
        "2,1,1,1,2",
        "2,6,7,8,2",
        "2,3,1,1,2",
        "2,2,2,2,2");

    /// <summary>
    /// Registers kinds 6, 7 and 8 as source, wire and output WiringNodes. With
    /// lockedWireWithSplines the wire becomes Immovable, and both source and wire get spline
    /// anchors. Otherwise the wire returns early as a bare node.
    /// </summary>
    private static void WireKinds(LevelScene scene, bool lockedWireWithSplines = false)
    {
        scene.TileKind<Tile>(6, t =>
        {
            var node = t.gameObject.AddComponent<WiringNode>();
            node.tile = t;
            node.isPowerSource = true;
            // Only the source carries a WiringNode_Input, pointed back at its node; the first test
            // expects this component to become WiringNode_Input.Instance.
            t.gameObject.AddComponent<WiringNode_Input>().thisWiringNode = node;
            if (lockedWireWithSplines) Splines(t, node);
        });
        scene.TileKind<Tile>(7, t =>
        {
            var node = t.gameObject.AddComponent<WiringNode>();
            node.tile = t;
            if (!lockedWireWithSplines) return;
            // This is the locked tile whose anchors the spline test expects at the obstacle
            // height.
            t.tileState = Tile.TileState.Immovable;
            Splines(t, node);
        });
        scene.TileKind<Tile>(8, t =>
        {
            var node = t.gameObject.AddComponent<WiringNode>();
            node.tile = t;
            // The first test reads this Animator's IsPowered flag, and WiringNode_Output refers to
            // the same node.
            node.animator = t.gameObject.AddComponent<Animator>();
            t.gameObject.AddComponent<WiringNode_Output>().wiringNode = node;
        });
    }

    /// <summary>
    /// Gives a tile three spline anchors through a WiringNodeSplineManager: Middle with no offset,
    /// and Left and Right half a unit to either side along x. The spline test finds these children
    /// by name and reads their world heights.
    /// </summary>
    private static void Splines(Tile tile, WiringNode node)
    {
        var splines = tile.gameObject.AddComponent<WiringNodeSplineManager>();
        splines.wiringNode = node;
        splines.splineNode_Middle = tile.Child("Middle").transform;
        splines.splineNode_Left = tile.Child("Left", Vector3.left * 0.5f).transform;
        splines.splineNode_Right = tile.Child("Right", Vector3.right * 0.5f).transform;
    }

    [Fact]
    public void PowerReachesTheOutputUntilTheWireIsDraggedAway()
    {
        // Captured inside the load callback so the assertions can read the listener's value later.
        Listener door = null;
        LevelScene scene = LevelScene.Load(WireMap, s =>
        {
            WireKinds(s);
            // Links the output at 3,2 to the listener created at 3,4, so the listener's value
            // follows the output's power.
            s.Link(3, 2, 3, 4);
            door = ListenerAt(3, 4);
        });
        // With source, wire and output adjacent in row 2, half a second is enough for the listener
        // to read 1 and for IsPowered to be set.
        Host.RunFor(0.5f);
        Animator outputAnimator = scene.TileAt(3, 2).GetComponent<Animator>();
        Assert.Equal(1f, door.ListenerValue);
        Assert.True(outputAnimator.GetBool("IsPowered"));
        // With the source's ghost copy deactivated, WiringNode_Input.Instance is still expected to
        // be the component on the real source tile.
        scene.TileAt(1, 2).ghostTile.gameObject.SetActive(false);
        Assert.Same(scene.TileAt(1, 2).GetComponent<WiringNode_Input>(), WiringNode_Input.Instance);

        // Dragging the wire column up moves the wire from 2,2 to 2,3 and breaks the row. Three
        // frames later the listener reads 0 and IsPowered is cleared.
        Assert.True(scene.Drag(2, 2, Vector2.up));
        Host.Run(3);

        Assert.IsType<WiringNode>(scene.TileAt(2, 3).GetComponent<WiringNode>());
        Assert.Equal(0f, door.ListenerValue);
        Assert.False(outputAnimator.GetBool("IsPowered"));
        NoErrors();
    }

    [Fact]
    public void SplinesRiseToTheObstacleHeightOnALockedTileAndTowardIt()
    {
        LevelScene scene = LevelScene.Load(WireMap, s =>
        {
            WireKinds(s, lockedWireWithSplines: true);
            // The obstacle mesh creator gets a ComputeShader and a height of 0.4 and is handed to
            // the TileManager; 0.4 is the height the anchors are expected to reach.
            var obstacles = SceneObject<MeshFilter>("Obstacle Mesh", Vector3.zero).gameObject.AddComponent<ObstacleMeshCreator>();
            obstacles.computeShader = new ComputeShader("ObstacleVis");
            obstacles.obstacleMeshHeight = 0.4f;
            s.TileManager.obstacleMeshCreator = obstacles;
        });
        Host.RunFor(0.5f);

        // World height of the named anchor child on the tile at x, y.
        float Height(int x, int y, string spline) => scene.TileAt(x, y).transform.Find(spline).position.y;
        // On the locked wire at 2,2 all three anchors sit at 0.4.
        Assert.Equal(new[] { 0.4f, 0.4f, 0.4f }, new[] { Height(2, 2, "Middle"), Height(2, 2, "Left"), Height(2, 2, "Right") });
        // On the movable source at 1,2, only the Right anchor, which faces the locked wire at 2,2,
        // rises to 0.4; Middle and Left stay at 0.
        Assert.Equal(new[] { 0f, 0f, 0.4f }, new[] { Height(1, 2, "Middle"), Height(1, 2, "Left"), Height(1, 2, "Right") });
        NoErrors();
    }

    /// <summary>
    /// The source sits at the origin and the other node gap units to its right, with only
    /// connector_D active. A Left end links at gap 1 or 1.04 but not at 1.06, so the accepted
    /// distance lies between 1.04 and 1.06. A Back or None end does not link even at gap 1. Being
    /// powered must match being linked.
    /// </summary>
    [Theory]
    [InlineData(1f, WiringNode.NodeConnectorDirection.Left, true)]
    [InlineData(1.04f, WiringNode.NodeConnectorDirection.Left, true)]
    [InlineData(1.06f, WiringNode.NodeConnectorDirection.Left, false)]
    [InlineData(1f, WiringNode.NodeConnectorDirection.Back, false)]
    [InlineData(1f, WiringNode.NodeConnectorDirection.None, false)]
    public void NodesLinkOnlyWhereConnectorEndsMeetAndOnlyLinkedNodesArePowered(float gap, WiringNode.NodeConnectorDirection otherEnd, bool linked)
    {
        // The managers are made by hand because no level is loaded in this test.
        Make<TileManager>();
        Make<GameStateManager>();
        // Builds the node on an inactive GameObject and activates it only after its fields are
        // set. Unity defers Awake on components added to an inactive object, so they start with
        // tile, input link and isPowerSource already in place.
        WiringNode Node(Vector3 position, bool source)
        {
            var go = new GameObject("Node");
            go.SetActive(false);
            go.transform.position = position;
            var node = go.AddComponent<WiringNode>();
            node.tile = go.AddComponent<Tile>();
            if (source) go.AddComponent<WiringNode_Input>().thisWiringNode = node;
            node.isPowerSource = source;
            go.SetActive(true);
            return node;
        }
        WiringNode source = Node(Vector3.zero, true), other = Node(Vector3.right * gap, false);
        // Setting A, B and C to None leaves connector_D as the only end that can meet the source.
        other.connector_A = other.connector_B = other.connector_C = WiringNode.NodeConnectorDirection.None;
        other.connector_D = otherEnd;

        Host.RunFor(0.3f);

        // A successful link is expected in the source's neighbourNodes slot 1.
        Assert.Equal(linked, source.neighbourNodes[1] == other);
        Assert.Equal(linked, other.isPowered);
        NoErrors();
    }
}

public class BoardObjectJigsawTests : EngineTest
{
    /// <summary>A puzzle on the tile at 2,3 with a left and a right piece at 1,2 and 3,2, linked to a listener at 0,0.</summary>
    private static (LevelScene scene, Listener listener) LoadPuzzle(string secondRow, System.Action<JigsawPuzzle, Tile, JigsawPiece> addMore = null)
    {
        // secondRow becomes y=3 in this five-row map, so its 6 puts the puzzle tile at 2,3, and
        // the pieces' cells 1,2 and 3,2 fall in the third string.
        Listener listener = null;
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            secondRow,
            "2,1,1,1,2",
            "2,3,1,1,2",
            "2,2,2,2,2"), s =>
        {
            s.TileKind<Tile>(6, t =>
            {
                var puzzle = t.gameObject.AddComponent<JigsawPuzzle>();
                var left = t.Child("Left piece").AddComponent<JigsawPiece>();
                var right = t.Child("Right piece").AddComponent<JigsawPiece>();
                // Left and Right point at each other, so each piece has exactly one assigned
                // neighbour. Both pieces start as children of the puzzle tile.
                left.Right = right;
                right.Left = left;
                puzzle._jigsawPieces.Add(new JigsawPieceListElement { jigsawPiece = left, gridCoordinates = new Vector2Int(1, 2) });
                puzzle._jigsawPieces.Add(new JigsawPieceListElement { jigsawPiece = right, gridCoordinates = new Vector2Int(3, 2) });
                // addMore runs after the two standard entries, so anything it adds starts at index
                // 2.
                addMore?.Invoke(puzzle, t, left);
            });
            // The puzzle tile is linked to the listener at 0,0, which receives the completed
            // puzzle's value.
            s.Link(2, 3, 0, 0);
            listener = ListenerAt(0, 0);
        });
        return (scene, listener);
    }

    [Fact]
    public void PiecesRideTheirTilesAndTheFinishedPuzzleSendsOneAndSinks()
    {
        var (scene, listener) = LoadPuzzle("2,1,6,1,2");
        Host.RunFor(0.2f);
        List<JigsawPieceListElement> pieces = scene.TileAt(2, 3).GetComponent<JigsawPuzzle>()._jigsawPieces;
        // After start, each piece is reparented to the tile at its grid cell. A clone without a
        // JigsawPiece component is parented to that tile's ghost.
        Assert.Same(scene.TileAt(1, 2).transform, pieces[0].jigsawPiece.transform.parent);
        Assert.Same(scene.TileAt(1, 2).ghostTile.transform, pieces[0].cloneJigsawPiece.transform.parent);
        Assert.Null(pieces[0].cloneJigsawPiece.GetComponent<JigsawPiece>());

        // The drag completes the puzzle, and the listener already reads 1 when Drag returns, with
        // no further time run.
        Assert.True(scene.Drag(1, 2, Vector2.right));
        Assert.Equal(1f, listener.ListenerValue);
        Host.RunFor(0.5f);
        // Half a second later, every piece and every clone has shrunk to zero scale.
        Assert.All(pieces, p => Close(Vector3.zero, p.jigsawPiece.transform.localScale));
        Assert.All(pieces, p => Close(Vector3.zero, p.cloneJigsawPiece.transform.localScale));
        NoErrors();
    }

    [Fact]
    public void AnEntryWithoutAPieceAndAPieceWithoutATileAtItsCellDoNotKeepThePuzzleFromCompleting()
    {
        // The 0 in secondRow is at 1,3, the cell given to the lone piece, and no clone is expected
        // for it.
        var (scene, listener) = LoadPuzzle("2,0,6,1,2", (puzzle, t, left) =>
        {
            var lone = t.Child("Lone piece").AddComponent<JigsawPiece>();
            // The lone piece's only neighbour is the left piece, assigned as Back.
            lone.Back = left;
            // A list entry with no piece becomes index 2, so the lone piece is index 3.
            puzzle._jigsawPieces.Add(new JigsawPieceListElement());
            puzzle._jigsawPieces.Add(new JigsawPieceListElement { jigsawPiece = lone, gridCoordinates = new Vector2Int(1, 3) });
        });
        Host.RunFor(0.2f);
        JigsawPieceListElement lonePiece = scene.TileAt(2, 3).GetComponent<JigsawPuzzle>()._jigsawPieces[3];
        Assert.Null(lonePiece.cloneJigsawPiece);

        Assert.True(scene.Drag(1, 2, Vector2.right));
        // The same single drag still yields 1, despite the empty entry and the cloneless piece.
        Assert.Equal(1f, listener.ListenerValue);
        Host.RunFor(0.5f);
        // The lone piece, though it has no clone, is still scaled down with the others.
        Close(Vector3.zero, lonePiece.jigsawPiece.transform.localScale);
        NoErrors();
    }

    [Theory]
    [InlineData(1f, true)]
    [InlineData(1.5f, false)]
    public void APieceIsConnectedWhenEachAssignedNeighbourIsWithinOneUnit(float gap, bool connected)
    {
        // Only piece has a neighbour, assigned as Back and placed gap units behind it on z. A gap
        // of 1 counts as connected and 1.5 does not. The neighbour has none assigned and reports
        // false. Exactly one error is expected in the log across these calls.
        var piece = Make<JigsawPiece>();
        var neighbour = Make<JigsawPiece>();
        piece.Back = neighbour;
        neighbour.transform.position = Vector3.back * gap;

        Assert.Equal(connected, piece.IsPieceConnectedToNeighbours());
        Assert.False(neighbour.IsPieceConnectedToNeighbours());
        Assert.Single(Host.Errors);
    }
}

public class BoardObjectSwapTests : EngineTest
{
    /// <summary>
    /// The single 6 is at 1,2, the target cell in every swap test below.
    /// </summary>
    private static readonly string SwapMap = Map(
        "2,2,2,2,2",
        "2,1,1,1,2",
        "2,6,1,1,2",
        "2,3,1,1,2",
        "2,2,2,2,2");

    [Fact]
    public void ASwapEventExchangesTwoIdleTiles()
    {
        TriggerEvents swapEvent = null;
        LevelScene scene = LevelScene.Load(SwapMap, s =>
        {
            // Kind 6 is a plain Tile here. The swap runs only when the TriggerEvents listener
            // calls SwapTilesFromList, fired directly through ExecuteEvents.
            s.TileKind<Tile>(6);
            var swap = SceneObject<SwapTiles>("Swap", Vector3.zero, c =>
            {
                c.targetTileCoords = new Vector2Int(1, 2);
                c.tileCoordsToSwapWith = new[] { new Vector2Int(3, 3) };
            });
            swapEvent = SceneObject<TriggerEvents>("Swap Event", Vector3.zero, e => e.triggerType = TriggerEvents.TriggerType.Other);
            swapEvent.eventsToExecute.AddListener(swap.SwapTilesFromList);
        });
        Host.RunFor(0.2f);
        Tile target = scene.TileAt(1, 2), other = scene.TileAt(3, 3);

        // The swap of 1,2 with 3,3 takes effect at once: the tiles trade cells, and TileManager
        // already reports settled.
        swapEvent.ExecuteEvents();

        Assert.Same(other, scene.TileAt(1, 2));
        Assert.Same(target, scene.TileAt(3, 3));
        Assert.True(scene.TileManager.TilesAreSettled);

        // A second swap restores both tiles, so the exchange is its own inverse.
        swapEvent.ExecuteEvents();

        Assert.Same(target, scene.TileAt(1, 2));
        Assert.Same(other, scene.TileAt(3, 3));
        NoErrors();
    }

    [Fact]
    public void ASwapDuringADragPutsTheOtherTileIntoThePath()
    {
        // A SwapTilePositions tile at 1,2 swaps while its row is held in a rightward drag, and the
        // incoming tile takes over its slot in the path. Trace: the row from 1,2 to 3,2 holds
        // swapTile, b, c. After the swap it is other, b, c, and the one-cell shift to the right
        // wraps c round to 1,2, giving c, other, b, while swapTile waits at 3,3.
        LevelScene scene = LevelScene.Load(SwapMap, s =>
            s.TileKind<SwapTilePositions>(6, t => t.startPositionsOfTilesToSwapWith = new[] { new Vector2Int(3, 3) }));
        var swapTile = (SwapTilePositions)scene.TileAt(1, 2);
        Tile other = scene.TileAt(3, 3), b = scene.TileAt(2, 2), c = scene.TileAt(3, 2);
        // Holds a rightward press on 2,2 without releasing, so the row is in the path and the
        // interaction state is moving.
        scene.Press(2, 2, Vector2.right, 4);
        List<Tile> path = PathManager.Instance.pathObject.path;
        // Kept so the test can check that other takes exactly this slot.
        int index = path.IndexOf(swapTile);
        Assert.Equal(InteractionManager.InteractionState.moving, InteractionManager.Instance.movementState);
        Assert.DoesNotContain(other, path);

        swapTile.SwapWithTileFromList();

        Assert.Same(other, path[index]);
        Assert.DoesNotContain(swapTile, path);
        Assert.True(scene.Release());
        Assert.Equal(new[] { c, other, b, swapTile }, new[] { scene.TileAt(1, 2), scene.TileAt(2, 2), scene.TileAt(3, 2), scene.TileAt(3, 3) });

        // The second swap finds other at its current cell 2,2, not its start cell 3,3. So swapTile
        // ends at 2,2 and other returns to 3,3.
        swapTile.SwapWithTileFromList();

        Assert.Equal(new[] { swapTile, other }, new[] { scene.TileAt(2, 2), scene.TileAt(3, 3) });
        NoErrors();
    }

    [Fact]
    public void ASwapOfTwoTilesOnTheDraggedRowCarriesEachAlongTheOthersPath()
    {
        SwapTiles swap = null;
        // Both swapped tiles lie on the dragged row. Without the swap, the rightward shift would
        // give c, a, b. With a and c exchanged mid-drag, each follows the other's path: a ends at
        // 1,2, c at 2,2, and b moves on to 3,2.
        LevelScene scene = LevelScene.Load(SwapMap, s =>
        {
            s.TileKind<Tile>(6);
            swap = SceneObject<SwapTiles>("Swap", Vector3.zero, c =>
            {
                c.targetTileCoords = new Vector2Int(1, 2);
                c.tileCoordsToSwapWith = new[] { new Vector2Int(3, 2) };
            });
        });
        Tile a = scene.TileAt(1, 2), b = scene.TileAt(2, 2), c = scene.TileAt(3, 2);
        scene.Press(2, 2, Vector2.right, 4);

        swap.SwapTilesFromList();

        Assert.True(scene.Release());
        Assert.Equal(new[] { a, c, b }, new[] { scene.TileAt(1, 2), scene.TileAt(2, 2), scene.TileAt(3, 2) });
        NoErrors();
    }
}

public class BoardObjectPlacementTests : EngineTest
{
    [Fact]
    public void ConveyorBeltsCarryASpawnedObjectToTheEndOfTheChainAndRespawnIt()
    {
        // Kinds 6 and 7 are belts at 1,2 and 2,2, both pushing along +x at speed 2, but only the
        // first spawns, with chance 1. A quarter second after it appears, the crate is between 1
        // and 2 on x at height 0.5, and half a second later between 2 and 3. After another half
        // second it has been destroyed at the chain's end, and one replacement sits back on the
        // first belt.
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            "2,6,7,1,2",
            "2,3,1,1,2",
            "2,2,2,2,2"), s =>
        {
            GameObject crate = Prefab("Crate");
            foreach (int kind in new[] { 6, 7 })
                s.TileKind<Tile>(kind, t =>
                {
                    var belt = t.gameObject.AddComponent<ConveyorBelt>();
                    belt.directionToCheckForNeighbour = Vector3.right;
                    belt.movementSpeed = 2f;
                    belt.prefabsToSpawn.Add(crate);
                    belt.chanceOfSpawningNewObject = kind == 6 ? 1f : 0f;
                });
        });
        Assert.True(Host.RunUntil(() => GameObject.Find("Crate(Clone)") != null, 60));
        // Instantiated objects carry Unity's (Clone) suffix, which is how the crate is found by
        // name.
        GameObject first = GameObject.Find("Crate(Clone)");

        Host.RunFor(0.25f);
        Assert.InRange(first.transform.position.x, 1f, 2f);
        Assert.Equal(0.5f, first.transform.position.y, 3);
        Host.RunFor(0.5f);
        Assert.InRange(first.transform.position.x, 2f, 3f);
        Host.RunFor(0.5f);

        // Unity's overloaded == reports a destroyed object as null, which a plain reference null
        // check would not.
        Assert.True(first == null);
        Assert.InRange(GameObject.Find("Crate(Clone)").transform.position.x, 1f, 2f);
        // Only one crate exists at a time: the old one is gone and a single new one has spawned.
        Assert.Single(Object.FindObjectsOfType<Transform>().Where(t => t.name == "Crate(Clone)"));
        NoErrors();
    }

    [Fact]
    public void TilesGetDecorationsLookAlikesAndAttachedObjectsTheirGhostsShare()
    {
        // A fixed seed makes the random rotations and the 0.5 flower chance repeatable, so the mix
        // of turns and flowers asserted below stays stable.
        Random.InitState(3);
        Transform pickup = null;
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2,2",
            "2,6,7,7,7,2",
            "2,3,1,7,1,2",
            "2,2,2,2,2,2"), s =>
        {
            s.TileKind<Tile>(6, t =>
            {
                // The 6 tile gets a SpawnFakeTile child with one tile value. Its look-alike must
                // carry no Tile component, neither on the tile nor in the ghost's clone.
                var fake = t.Child("Fake").AddComponent<SpawnFakeTile>();
                fake.parentTile = t;
                fake.tileValues.Add(0);
            });
            GameObject flower = Prefab("Flower");
            // Every 7 tile gets a randomly rotated Model child and a Decoration child that spawns
            // a flower with chance 0.5.
            s.TileKind<Tile>(7, t =>
            {
                t.Child("Model").AddComponent<RandomRotation>();
                var decoration = t.Child("Decoration").AddComponent<InstantiateRandomPrefab>();
                decoration.chanceOfSpawning = 0.5f;
                decoration.prefabs.Add(flower);
            });
            // The pickup starts away from the board at 9, 0, 9. With keepOffset false it is
            // expected to sit on the tile at 2,1 itself.
            pickup = SceneObject<AttachToTile>("Pickup", new Vector3(9f, 0f, 9f), a =>
            {
                a.tileStartCoords = new Vector2Int(2, 1);
                a.keepOffset = false;
            }).transform;
        });
        Host.RunFor(0.3f);

        Tile fakeHolder = scene.TileAt(1, 2);
        GameObject lookAlike = fakeHolder.transform.Find("Fake/fake tile").gameObject;
        Assert.Null(lookAlike.GetComponent<Tile>());
        Assert.Null(fakeHolder.ghostTile.transform.Find("Fake/fake tile(Clone)").GetComponent<Tile>());

        // Only the 7 tiles have a Model child, so these are the decorated tiles.
        Tile[] decorated = scene.TileManager.allTiles.Where(t => t.transform.Find("Model") != null).ToArray();
        float[] turns = decorated.Select(t => t.transform.Find("Model").localEulerAngles.y).ToArray();
        // Mathf.Repeat(y + 1, 90) - 1 maps any angle within a degree of a multiple of 90 to about
        // 0, which also covers float wrap. For example, 270 gives 1 - 1 = 0, and 359.999 gives
        // 0.999 - 1 ≈ 0. So each turn must be a quarter-turn multiple to two decimals.
        Assert.All(turns, y => Assert.Equal(0f, Mathf.Repeat(y + 1f, 90f) - 1f, 2));
        // More than one distinct turn shows the rotation actually varies.
        Assert.True(turns.Distinct().Count() > 1);
        bool[] flowers = decorated.Select(t => t.transform.Find("Decoration/Flower(Clone)") != null).ToArray();
        // With this seed some tiles get a flower and some do not; sorting the distinct flags
        // descending puts true first.
        Assert.Equal(new[] { true, false }, flowers.Distinct().OrderByDescending(f => f));
        // Each ghost has a flower exactly where its tile has one, and the spawner component itself
        // is not copied to the ghost.
        Assert.Equal(flowers, decorated.Select(t => t.ghostTile.transform.Find("Decoration/Flower(Clone)") != null));
        Assert.All(decorated, t => Assert.Null(t.ghostTile.GetComponentInChildren<InstantiateRandomPrefab>()));

        Tile carrier = scene.TileAt(2, 1);
        Assert.Same(carrier.transform, pickup.parent);
        Assert.NotNull(carrier.ghostTile.transform.Find("Pickup(Clone)"));
        Assert.True(scene.Drag(2, 1, Vector2.right));
        // After the drag, the pickup is still on its carrier, which now sits at cell 3,1.
        Close(carrier.transform.position, pickup.position);
        Close(Cell(3, 1), pickup.position);
        NoErrors();
    }

    [Fact]
    public void CollidersBodiesAndShaderPositionsFollowTheirTiles()
    {
        Rigidbody pickup = null;
        // A collider child is moved under a Tile Colliders parent and must stay within 0.05 of its
        // tile. The RigidbodyFollowTile stays one unit above its tile. TilePositionToGlobalArray
        // publishes the tile and ghost positions, each raised by the offset, to the
        // LightPositionArray shader globals.
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            "2,6,1,1,2",
            "2,3,1,1,2",
            "2,2,2,2,2"), s =>
        {
            s.TileKind<Tile>(6, t =>
            {
                GameObject collider = t.Child("Collider");
                collider.AddComponent<TilePhysicsCollider>();
                collider.AddComponent<Rigidbody>();
            });
            SceneObject<TilePhysicsCollisionUpdater>("Tile Physics", Vector3.zero);
            pickup = SceneObject<RigidbodyFollowTile>("Pickup", Vector3.zero, f =>
            {
                f.tileStartCoords = new Vector2Int(1, 2);
                f.offset = Vector3.up;
            }).GetComponent<Rigidbody>();
            SceneObject<TilePositionToGlobalArray>("Lights", Vector3.zero).tileCoordsToParse.Add(
                new TilePositionToGlobalArray.TileCoordData { coords = new Vector2Int(1, 2), offset = Vector3.up });
        });
        Host.RunFor(0.2f);
        Tile tile = scene.TileAt(1, 2);
        Transform collider = Object.FindObjectOfType<TilePhysicsCollider>().transform;
        Assert.Equal("Tile Colliders", collider.parent.name);

        // A held press on 1,2 moves both the tile and its ghost, so both array entries can be
        // checked mid-drag.
        scene.Press(1, 2, Vector2.right, 6);
        Host.Run(2);
        Vector4[] lights = Shader.GetGlobalVectorArray("LightPositionArray");
        // One configured coordinate yields length 2: an entry for the tile and one for its ghost.
        Assert.Equal(2, Shader.GetGlobalInt("LightPositionArrayLength"));
        Assert.Equal(1f, lights[0].w);
        Close(tile.transform.position + Vector3.up, lights[0]);
        // Only xyz of the ghost entry is compared, through the Vector3 cast.
        Close(tile.ghostTile.transform.position + Vector3.up, (Vector3)lights[1]);

        Assert.True(scene.Release());
        Host.Run(3);
        // After release the tile has left cell 1,2, so the collider and pickup checks below cannot
        // pass just by staying at the start cell.
        Assert.NotEqual(Cell(1, 2), tile.transform.position);
        Assert.InRange(Vector3.Distance(tile.transform.position, collider.position), 0f, 0.05f);
        Close(tile.transform.position + Vector3.up, pickup.position);
        NoErrors();
    }

    [Fact]
    public void AWizardObstacleTakesItsCellAndTurnsTowardThePlayer()
    {
        Transform prefabVisual = null;
        // The wizard prefab is installed as bespokeImmovableTile2, and the level places one copy
        // at 3,2. The prefab's visual faces more than 90 degrees away from the tile at 1,1. Its
        // copy ends within 10 degrees of that direction after three seconds, so the turn comes
        // from the placed obstacle. Visible stays false until VisualizeObstacle is called.
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            "2,1,1,40,2",
            "2,3,1,1,2",
            "2,2,2,2,2"), s =>
        {
            var wizard = new GameObject("Wizard");
            // Kept inactive so the fields below are set before Awake can run on the added
            // component.
            wizard.SetActive(false);
            var obstacle = wizard.AddComponent<WizardObstacleImmovableTile>();
            obstacle.animator = wizard.AddComponent<Animator>();
            prefabVisual = obstacle.obstacleVisualTransform = obstacle.Child("Visual").transform;
            s.Bespoke.bespokeImmovableTile2 = Host.MakePrefab(obstacle);
        });
        // Exactly one immovable tile is expected at 3,2, and the cast requires it to be the wizard
        // type.
        var placed = (WizardObstacleImmovableTile)Assert.Single(scene.TileManager.GetImmovableTileAtGridPosition(new Vector2Int(3, 2)));
        Transform visual = placed.obstacleVisualTransform;
        Vector3 toPlayer = scene.TileAt(1, 1).transform.position - visual.position;
        Assert.True(Vector3.Angle(prefabVisual.forward, toPlayer) > 90f);

        Host.RunFor(3f);

        Assert.InRange(Vector3.Angle(visual.forward, toPlayer), 0f, 10f);
        Assert.False(placed.animator.GetBool("Visible"));
        placed.VisualizeObstacle(scene.TileAt(1, 2).transform);
        Assert.True(placed.animator.GetBool("Visible"));
        NoErrors();
    }

    [Fact]
    public void SnapToCenterOfGridCentresTheRigAndBacksItsCameraOff()
    {
        Transform rig = null;
        LevelScene.Load(Map(
            "2,2,2,2,2,2",
            "2,3,1,1,1,2",
            "2,2,2,2,2,2"), s =>
        {
            // The map is six columns by three rows, so the grid centre is x 3, z 1.5, and yOffset
            // lifts the rig to y 1. The camera is rotated 90 degrees about x to look straight
            // down. Backed off by cameraDistance 5 along its view, it sits at y 6.
            rig = SceneObject<SnapToCenterOfGrid>("Camera Rig", Vector3.zero, r =>
            {
                r.yOffset = 1f;
                r.cameraDistance = 5f;
                r.Child("Rig Camera").AddComponent<Camera>().transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            }).transform;
        });
        Host.Run(2);

        Close(new Vector3(3f, 1f, 1.5f), rig.position);
        Close(new Vector3(3f, 6f, 1.5f), rig.Find("Rig Camera").position);
    }
}

public class BoardObjectAntagonistTests : EngineTest
{
    /// <summary>
    /// Waits up to 900 for the scene to hold a new LoadLevel with its tiles loaded and input
    /// allowed again; both antagonist tests detect the reload this way.
    /// </summary>
    private static bool Reloaded(LevelScene scene, LoadLevel before)
        => Host.RunUntil(() => scene.LoadLevel != before && scene.LoadLevel.AreTilesLoaded() && InputManager.Instance.AllowInteract, 900);

    [Fact]
    public void TheHomingAntagonistChasesWhileTilesMoveAndReloadsTheLevelOnReachingThePlayer()
    {
        HomingAntagonist homing = null;
        // The character starts 0.6 right of cell 1,1 and must not move during 1.1 s without tile
        // movement. During a held rightward press on 2,2, its x drops. With a failStateTimer of
        // 0.1, within ten frames its particles play, input is blocked and a fade starts. After
        // release the level reloads.
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            "2,1,1,1,2",
            "2,3,1,1,2",
            "2,2,2,2,2"), s => homing = SceneObject<HomingAntagonist>("Homing", Vector3.zero, h =>
        {
            h.characterTransform = h.Child("Character", Cell(1, 1) + Vector3.right * 0.6f).transform;
            h.closeToTargetParticles = h.Child("Particles").AddComponent<ParticleSystem>();
            h.failStateTimer = 0.1f;
            h.reloadLevelFadeTime = 0.5f;
        }));
        LoadLevel before = scene.LoadLevel;
        Vector3 start = homing.characterTransform.position;
        Host.RunFor(1.1f);
        Close(start, homing.characterTransform.position);

        scene.Press(2, 2, Vector2.right, 3);
        Host.Run(10);

        Assert.True(homing.characterTransform.position.x < start.x);
        Assert.True(homing.closeToTargetParticles.isPlaying);
        Assert.False(InputManager.Instance.AllowInteract);
        Assert.True(SceneTransitionManager.Instance.IsCurrentlyFading());
        scene.Release();
        Assert.True(Reloaded(scene, before));
        Host.RunFor(1f);
        NoErrors();
    }

    [Fact]
    public void TheMirrorAntagonistMirrorsAPlayerStepIntoAnEmptyCellAndFailsTheLevelBesideThePlayer()
    {
        MirrorAntagonist mirror = null;
        // The mirror starts on 2,3. Dragging 3,1 up puts the PlayerTile at 3,2, and the mirror
        // steps the opposite way to 2,2, the 0 cell, beside the player. By 0.4 s its
        // failStateTimer of 0.3 has run out, input is blocked and the level reloads.
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            "2,1,1,1,2",
            "2,1,0,1,2",
            "2,1,1,3,2",
            "2,2,2,2,2"), s => mirror = SceneObject<MirrorAntagonist>("Mirror", Cell(2, 3), m =>
        {
            var fail = m.gameObject.AddComponent<AntagonistFailState>();
            fail.mirrorAntagonistComponent = m;
            fail.closeToTargetParticles = m.Child("Particles").AddComponent<ParticleSystem>();
            fail.failStateTimer = 0.3f;
            fail.reloadLevelFadeTime = 0.5f;
        }));
        LoadLevel before = scene.LoadLevel;
        Host.RunFor(0.2f);

        Assert.True(scene.Drag(3, 1, Vector2.up));

        Assert.InRange(Vector3.Distance(Cell(2, 2), mirror.transform.position), 0f, 0.1f);
        Assert.IsType<PlayerTile>(scene.TileAt(3, 2));
        Host.RunFor(0.4f);
        Assert.False(InputManager.Instance.AllowInteract);
        Assert.True(Reloaded(scene, before));
        Host.RunFor(1f);
        NoErrors();
    }
}

public class BoardObjectMirrorRuleTests : EngineTest
{
    [Fact]
    public void FromAnEmptyCellTheMirrorAntagonistRefusesAStepIntoATileMirrorsTwoStepsAndStaysOnItsCell()
    {
        MirrorAntagonist mirror = null;
        // Column x=1 holds 0 at y 2 to 5 and a 1 at y 1, and the mirror starts at 1,2. The upward
        // drag of 3,3 would mirror it down onto 1,1, which holds a tile, so it stays at 1,2. The
        // two downward drags are each mirrored one step up, 1,2 to 1,3 to 1,4. Five more seconds
        // of lerping at speed 5 leave it within 0.01 of 1,4.
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            "2,0,1,1,2",
            "2,0,1,1,2",
            "2,0,1,3,2",
            "2,0,1,1,2",
            "2,1,1,1,2",
            "2,2,2,2,2"), s => mirror = SceneObject<MirrorAntagonist>("Mirror", Cell(1, 2), m => m.lerpToClosestTileSpeed = 5f));
        Host.RunFor(0.2f);

        Assert.True(scene.Drag(3, 3, Vector2.up));
        Host.RunFor(1f);
        Assert.IsType<PlayerTile>(scene.TileAt(3, 4));
        Assert.InRange(Vector3.Distance(Cell(1, 2), mirror.transform.position), 0f, 0.05f);

        foreach (int y in new[] { 3, 4 })
        {
            // Drags 3,4 and then 3,5 down; after each drag the mirror is expected at 1,y.
            Assert.True(scene.Drag(3, y + 1, Vector2.down));
            Host.RunFor(1f);
            Assert.InRange(Vector3.Distance(Cell(1, y), mirror.transform.position), 0f, 0.05f);
        }
        Host.RunFor(5f);
        Assert.InRange(Vector3.Distance(Cell(1, 4), mirror.transform.position), 0f, 0.01f);
        NoErrors();
    }
}

public class BoardObjectEventTests : EngineTest
{
    [Fact]
    public void RegionAndSettleTriggersFireTheirEventsAsThePlayerDragsARow()
    {
        var fired = new List<string>();
        // Each listener appends its label, so the exact order of firing can be asserted as one
        // list.
        UnityAction Note(string what) => () => fired.Add(what);
        // A marker rides the tile at 2,2 into a settle-gated region at 3,2. The player region
        // covers 2,2, and a Once region covers the start cell 1,2. On load the player region
        // reports out and the start region reports the player at start. The rightward drag then
        // yields moving, player in, marker in region and settled in that order. The Once start
        // region fires nothing when the player leaves it.
        LevelScene scene = LevelScene.Load(Map(
            "2,2,2,2,2",
            "2,1,1,1,2",
            "2,3,1,1,2",
            "2,1,1,1,2",
            "2,2,2,2,2"), s =>
        {
            var marker = SceneObject<AttachToTile>("Marker", Vector3.zero, a =>
            {
                a.tileStartCoords = new Vector2Int(2, 2);
                a.keepOffset = false;
            }).transform;
            var region = SceneObject<BoundsTrigger>("Region", Cell(3, 2), b =>
            {
                b.transform.localScale = new Vector3(0.9f, 1f, 0.9f);
                b.triggerTransform = marker;
                b.onlyTriggerWhenTilesAreSettled = true;
            });
            region.eventsToTrigger.AddListener(Note("marker in region"));
            var playerRegion = SceneObject<PlayerBoundsTrigger>("Player Region", Cell(2, 2), b => b.transform.localScale = new Vector3(0.9f, 1f, 0.9f));
            playerRegion.eventsToTriggerWhenInBounds.AddListener(Note("player in"));
            playerRegion.eventsToTriggerWhenOutBounds.AddListener(Note("player out"));
            var startRegion = SceneObject<PlayerBoundsTrigger>("Start Region", Cell(1, 2), b => b.triggerType = PlayerBoundsTrigger.TriggerType.Once);
            startRegion.eventsToTriggerWhenInBounds.AddListener(Note("player at start"));
            startRegion.eventsToTriggerWhenOutBounds.AddListener(Note("player left start"));
            var settle = SceneObject<TilesSettledTrigger>("Settle", Vector3.zero);
            settle.eventsToFireOnTilesMoving.AddListener(Note("moving"));
            settle.eventsToFireOnTilesSettled.AddListener(Note("settled"));
        });
        Host.RunFor(0.3f);
        Assert.Equal(new[] { "player out", "player at start" }, fired);

        Assert.True(scene.Drag(1, 2, Vector2.right));
        Host.Run(2);

        Assert.Equal(new[] { "player out", "player at start", "moving", "player in", "marker in region", "settled" }, fired);
        NoErrors();
    }

    [Fact]
    public void LifecycleAndMessageEventsFireAndTheMusicControllerDrivesTheMusic()
    {
        var fired = new List<string>();
        ExecuteUnityEvents onCollision = null;
        TriggerEvents onDisable = null;
        FMODUnity.StudioEventEmitter music = null;
        // A Music scene is registered with a builder that creates the emitter and controllers,
        // next to an empty Next scene. Loading Music starts the emitter with Intensity 0.7.
        // Loading Next destroys the end controller, whose OnDestroy trigger stops the music, and
        // the emitter is destroyed too.
        SceneManager.Register("Assets/Scenes/Music.unity", () =>
        {
            music = SceneObject<FMODUnity.StudioEventEmitter>("Music", Vector3.zero, e => e.Event = "event:/Music/Level");
            music.gameObject.AddComponent<BackgroundMusic>();
            var start = SceneObject<BackgroundMusicController>("Music Start", Vector3.zero);
            // The first listener selects the parameter name and the second sets its value;
            // UnityEvent invokes listeners in the order they were added.
            start.eventsToExecute.AddListener(() => start.SetSelectedParameterName("Intensity"));
            start.eventsToExecute.AddListener(() => start.SetParameterOnBackgroundMusic(0.7f));
            var end = SceneObject<BackgroundMusicController>("Music End", Vector3.zero, c => c.triggerType = TriggerEvents.TriggerType.OnDestroy);
            end.eventsToExecute.AddListener(end.StopBackgroundMusic);
            onDisable = SceneObject<TriggerEvents>("On Disable", Vector3.zero, t => t.triggerType = TriggerEvents.TriggerType.OnDisable);
            onDisable.eventsToExecute.AddListener(() => fired.Add("disabled"));
            onCollision = SceneObject<ExecuteUnityEvents>("On Collision", Vector3.zero, e => e.triggerType = ExecuteUnityEvents.TriggerType.OnCollisionEnter);
            onCollision.eventsToTrigger.AddListener(() => fired.Add("collision"));
            SceneObject<ExecuteUnityEvents>("On Timer", Vector3.zero, e =>
            {
                e.triggerType = ExecuteUnityEvents.TriggerType.AfterTimerExpired;
                e.executionTimer = 0.5f;
            }).eventsToTrigger.AddListener(() => fired.Add("timer"));
        });
        SceneManager.Register("Assets/Scenes/Next.unity", () => { });
        SceneManager.LoadScene("Assets/Scenes/Music.unity");
        Host.Run(2);
        Assert.True(music.IsPlaying());
        Assert.Equal(0.7f, music.Parameters["Intensity"]);

        // OnCollisionEnter is raised directly through SendMessage with a downward collision, with
        // no physics contact involved.
        onCollision.SendMessage("OnCollisionEnter", new Collision(null, Vector3.down));
        onDisable.gameObject.SetActive(false);
        // Collision and disable both fire within 0.3 s, but the 0.5 s timer fires only during the
        // next 0.3 s.
        Host.RunFor(0.3f);
        Assert.Equal(new[] { "collision", "disabled" }, fired);
        Host.RunFor(0.3f);
        Assert.Equal(new[] { "collision", "disabled", "timer" }, fired);

        SceneManager.LoadScene("Assets/Scenes/Next.unity");
        Host.Run(1);
        Assert.False(music.IsPlaying());
        // Only Unity's overloaded == shows the emitter as destroyed after the scene change.
        Assert.True(music == null);
        NoErrors();
    }

    [Theory]
    [InlineData(BoundsTrigger.TriggerType.Repeat, 3)]
    [InlineData(BoundsTrigger.TriggerType.Once, 1)]
    public void ABoundsTriggerFiresOnEachCrossingOrOnlyTheFirst(BoundsTrigger.TriggerType type, int expected)
    {
        var mover = new GameObject("Mover").transform;
        // A region scaled to 2 about the origin watches the mover. The mover starts outside at x
        // 5, then moves to 0.5, 3, 0 and -0.9. That path goes in, out and back in, then stays
        // inside. Repeat is expected to count 3 and Once only the first.
        var region = Make<BoundsTrigger>();
        region.transform.localScale = Vector3.one * 2f;
        region.triggerTransform = mover;
        region.triggerType = type;
        int fired = 0;
        region.eventsToTrigger.AddListener(() => fired++);
        mover.position = Vector3.right * 5f;
        // Running 0.2 s with the mover at x 5 gives the trigger a settled outside state before the
        // moves.
        Host.RunFor(0.2f);

        foreach (float x in new[] { 0.5f, 3f, 0f, -0.9f })
        {
            mover.position = Vector3.right * x;
            // One step per position lets the trigger see each move as a separate frame.
            Host.Step();
        }

        Assert.Equal(expected, fired);
    }
}
