/*
 * Drives each level's custom-logic component through its public entry points, on a scene that
 * LevelScriptScene.Load builds from a text map, and checks what the player would see: tile places,
 * camera size and look point, the paper colour, character emotions, prompt windows, the input lock
 * and the next-level load. Each test registers a prefab for each map character with Put and adds
 * the logic with its fields set before Awake. It then moves simulated time with Host.Run, RunFor
 * or Step, and ends with NoErrors. Coordinates take x from the map column and count y upward from
 * the bottom row, so in a five-row map the second row is y 3.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Xunit;
using static LevelScriptScene;

/// <summary>
/// Each level's own script, driven as the level's UnityEvents would call it, on a level scene built
/// in code with what the script looks up.
/// </summary>
public class LevelScriptTests : EngineTest
{
    /// <summary>
    /// Passes only when the distance is strictly below the tolerance. The default of 1e-3 is meant
    /// for exact targets; the looser calls pass 0.2 for eased or perspective camera moves.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        => Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, was {actual}");

    /// <summary>
    /// Runs last in each test, so an error logged anywhere during the frames fails the test even
    /// when every assert passed. All collected messages are joined one per line into the failure
    /// text.
    /// </summary>
    private static void NoErrors()
    {
        // An empty error list passes silently.
        if (Host.Errors.Count > 0) Assert.Fail(string.Join("\n", Host.Errors));
    }

    /// <summary>
    /// Only the drag and the locked tile's button events are driven by hand. The NPC's animation is
    /// expected to start once the tile is unlocked.
    /// </summary>
    [Fact]
    public void Chapter1Level3NpcReactsOnceTheLockedTileOpens()
    {
        // 'L' is in column 2 of the second of five rows, so it sits at (2,3), and 'N' sits next to
        // it at (3,3). These match the coordinates handed to the logic.
        var scene = Load("#####/#oLN#/#Poo#/#ooo#/#####", s =>
        {
            s.Put('P', Character("Player"));
            // Animated with 0.2 gives the locked tile a 0.2 s clip. LockedTileInteractable also
            // needs a Tile on the same object so that it takes a grid place.
            s.Put('L', Animated<LockedTileInteractable>("Locked", 0.2f, l => l.gameObject.AddComponent<Tile>()));
            // The NPC keeps the default 1 s clip, which the later 1.5 s wait outlasts.
            s.Put('N', Animated<Tile>("Npc"));
            s.Add<CustomLogic_Chapter_1_Level_3>(c => { c.lockedTileCoords = new Vector2Int(2, 3); c.npcCoords = new Vector2Int(3, 3); });
        });
        var npc = scene.At<Animation>(3, 3);
        var locked = scene.At<LockedTileInteractable>(2, 3);
        // Puts one "Key" in the save data before the button events fire; the unlock asserted below
        // is expected with it in place.
        SaveDataManager.Instance.AddValue("Key", 1);

        // Moves the player from (1,2) to (2,2), just below the locked tile. The NPC must still be
        // idle afterwards, because the drag alone is not the trigger.
        Assert.True(scene.Level.Drag(1, 2, Vector2.right));
        Assert.False(npc.isPlaying);
        // The button events fire directly, with no UI click.
        locked.TryTriggerButtonEvents();
        // Two frames are enough for the unlock and for the NPC clip to start.
        Host.Run(2);

        Assert.True(locked.tileIsUnlocked);
        Assert.True(npc.isPlaying);
        // 1.5 s is past the NPC's 1 s clip, so it has stopped. This shows the clip plays once and
        // does not loop.
        Host.RunFor(1.5f);
        Assert.False(npc.isPlaying);
        NoErrors();
    }

    /// <summary>
    /// The pickup runs as a zoom in with the palette and faces changed, then a zoom back out. A
    /// second pickup that is cut short must still hand back the interface updates.
    /// </summary>
    [Fact]
    public void Chapter1Level5MirrorPickupZoomsInAndOutWithPaletteAndFaces()
    {
        // Assigned inside the build callback, so the test can call the sequence methods later.
        CustomLogic_Chapter_1_Level_5 c = null;
        // The mirror 'M' is at (4,2) and the player 'P' at (2,2), both in the second of five rows.
        var scene = Load("#######/#ooooo#/#oPoMo#/#ooRoo#/#######", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('R', Reflection());
            s.Put('M', Prefab<Tile>("Mirror"));
            // Adds the camera's minimum-size component, which the sequence must turn off while it
            // zooms and turn back on afterwards.
            s.MinimumCameraSize();
            // The blender goes from a white to a black paper colour. Black paper is the sign that
            // the palette blend finished.
            var blender = s.Blender(Color.black);
            c = s.Add<CustomLogic_Chapter_1_Level_5>(c =>
            {
                c.mirrorCoords = new Vector2Int(4, 2);
                c.camera = s.Camera;
                c.lerpColorPalettes = blender;
                // The assert further down compares orthographicSize with this value, so here it
                // acts as an orthographic size of 2.
                c.targetFov = 2f;
                c.sparkle = new GameObject("Sparkle").AddComponent<ParticleSystem>();
            });
        });
        // Lets the level settle before startSize is read, so the zoom-out has the starting size to
        // return to.
        Host.RunFor(0.2f);
        float startSize = scene.Camera.orthographicSize;
        var minimumSize = scene.Camera.GetComponent<SetMinimumCameraSize>();

        c.DoMirrorPickupSequence();
        // One frame passes before the immediate effects are checked: sparkle playing, minimum size
        // off, interface updates paused and the player looking scared.
        Host.Step();
        Assert.True(c.sparkle.isPlaying);
        Assert.False(minimumSize.enabled);
        Assert.False(scene.Interface.updateInterfaceUIElements);
        Assert.Equal("Scared", Emotion(scene.Characters.playerCharacter));
        // 3.1 s covers the whole zoom-in.
        Host.RunFor(3.1f);
        Assert.Equal(2f, scene.Camera.orthographicSize);
        // Tile centres sit at x+0.5, y+0.5, so the player is at (2.5,2.5) and the mirror at
        // (4.5,2.5). The expected look point (3.5, 2.5) is halfway between them.
        Near(new Vector3(3.5f, 0.5f, 2.5f), scene.LookPoint(0.5f));
        Assert.Equal(Color.black, PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Paper));
        Assert.Equal("Happy", scene.Characters.reflectionCharacter.face.emotionToDisplay);
        Assert.True(scene.Interface.updateInterfaceUIElements);

        // The zoom-out must stop the sparkle, restore startSize and re-enable the minimum size.
        c.EndMirrorPickupSequence();
        Host.RunFor(1.1f);
        Assert.False(c.sparkle.isPlaying);
        Assert.Equal(startSize, scene.Camera.orthographicSize);
        // (3.5, 2.5) is the centre of the 7 by 5 map: 7/2 and 5/2. The camera returns to its
        // framing of the whole level.
        Near(new Vector3(3.5f, 0.25f, 2.5f), scene.LookPoint(0.25f));
        Assert.True(minimumSize.enabled);

        c.DoMirrorPickupSequence(); // ended mid-zoom, the interface still updates again
        // One second is shorter than the 3.1 s the full zoom-in needed, so the end call arrives
        // partway through.
        Host.RunFor(1f);
        c.EndMirrorPickupSequence();
        Host.RunFor(1.1f);
        Assert.True(scene.Interface.updateInterfaceUIElements);
        NoErrors();
    }

    /// <summary>
    /// Covers the mirror item granted at start and then taken away, the sad face chosen from the
    /// saved face set, and the spleen tiles being switched on.
    /// </summary>
    [Fact]
    public void Chapter2Level5GrantsAndTakesTheMirrorAndWakesTheSpleenTiles()
    {
        // The order matters: index 3, "Idle Sad", is the sprite the sad expression is expected to
        // show.
        string[] types = { "Idle", "Look Up", "Look Down", "Idle Sad", "Look Up Sad", "Look Down Sad" };
        // Two face sets are built, each with one new sprite per type listed, six in all per set.
        CharacterCreationScriptableObject faces = FaceLibrary(types);
        CustomLogic_Chapter_2_Level_5 c = null;
        var scene = Load("######/#PoRo#/#SooS#/######", s =>
        {
            // The player's first FaceSwitcher (the Face part, created first by Character) gets a
            // display component that reads from the face library. The switcher is then pointed at
            // that display.
            s.Put('P', Character<PlayerTile>("Player", p =>
            {
                var display = p.GetComponentInChildren<FaceSwitcher>(true).gameObject.AddComponent<DisplayCharacterCreationTexture>();
                display.characterCreationAssets = faces;
                p.GetComponentInChildren<FaceSwitcher>(true).displayCharacterCreationTexture = display;
            }));
            s.Put('R', Reflection());
            // Each spleen tile starts with its Spleen disabled and its prompt not interactable.
            s.Put('S', SpleenTile());
            c = s.Add<CustomLogic_Chapter_2_Level_5>(c =>
            {
                c.playerCoords = new Vector2Int(1, 2);
                c.playerReflectionCoords = new Vector2Int(3, 2);
                // (1,1) and (4,1) are the two 'S' cells in the third of four rows.
                c.spleenCoords = new List<Vector2Int> { new Vector2Int(1, 1), new Vector2Int(4, 1) };
            });
        });
        // Selects face set 1. The sad sprite checked below comes from texturesList[1].
        SaveDataManager.Instance.AddValue("PLAYER_FACE", 1);
        Host.RunFor(0.2f);
        // After 0.2 s the level has put the mirror into the save data with a value of 1.
        Assert.Equal(1, SaveDataManager.Instance.CheckSavedInt("Mirror"));

        c.SetPlayerSadExpression();
        // The same sprite object is expected: set 1, index 3, "Idle Sad".
        Assert.Same(faces.texturesList[1].sprites[3], scene.Characters.playerCharacter.face.spriteRenderer.sprite);

        var reflection = (PlayerReflectionTile)scene.TileAt(3, 2);
        // Gives the reflection time to become active before the mirror is taken away.
        Host.RunFor(1f);
        Assert.True(reflection.reflectionIsActive);
        c.RemoveMirrorFromItems();
        Host.RunFor(1f);
        Assert.Equal(0, SaveDataManager.Instance.CheckSavedInt("Mirror"));
        Assert.False(reflection.reflectionIsActive);
        // Reads the renderer's material instance, where the face fade-in is expected back at 0.
        Assert.Equal(0f, reflection.faceSpriteRenderer.material.GetFloat("_FadeIn"));

        // Each listed spleen tile gets its Spleen enabled and its prompt made interactable.
        c.EnableSpleenTiles();
        foreach (var spleenTile in new[] { scene.TileAt(1, 1), scene.TileAt(4, 1) })
        {
            Assert.True(spleenTile.GetComponentInChildren<Spleen>().enabled);
            Assert.True(spleenTile.GetComponent<TextPrompt>().isInteractable);
        }
        NoErrors();
    }

    /// <summary>
    /// The end sequence runs in timed stages, which are checked in order: spleens, emotions, the
    /// prompt, then the zoom and palette. After the text is read, the door event must open the door
    /// and lead on to the next level.
    /// </summary>
    [Fact]
    public void Chapter3Level5EndSequenceZoomsShowsThePromptAndOpensTheDoor()
    {
        CustomLogic_Chapter_3_Level_5 c = null;
        // Row "#PoRTD#" is y 2 and row "#SoZoX#" is y 1. So the door is at (5,2), the prompt at
        // (5,1) and the raised spleen tile 'Z' at (3,1).
        var scene = Load("#######/#PoRTD#/#SoZoX#/#######", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('R', Reflection());
            s.Put('T', Character("Tove"));
            s.Put('D', Door());
            s.Put('S', SpleenTile());
            // This spleen tile starts Raised. It is the listed spleen that must stay disabled.
            s.Put('Z', SpleenTile(Tile.TileState.Raised));
            s.Put('X', Prompt());
            var blender = s.Blender(Color.black);
            c = s.Add<CustomLogic_Chapter_3_Level_5>(c =>
            {
                c.camera = s.Camera;
                c.targetFov = 30f;
                c.cameraZoomTarget = new Vector3(3f, 0f, 2f);
                c.lerpColorPalettes = blender;
                c.doorCoords = new Vector2Int(5, 2);
                c.endOfLevelTextPromptTile = new Vector2Int(5, 1);
                // Both spleen tiles are listed, yet only the movable one at (1,1) is expected to
                // wake.
                c.spleenCoords = new List<Vector2Int> { new Vector2Int(1, 1), new Vector2Int(3, 1) };
            });
        });
        Host.RunFor(0.2f);
        var prompt = scene.At<TextPrompt>(5, 1);

        c.TriggerEndOfLevelSequence();
        // At 0.5 s the spleens and emotions have changed, but the prompt is not yet checked.
        Host.RunFor(0.5f);
        Assert.True(scene.TileAt(1, 1).GetComponentInChildren<Spleen>().enabled);
        Assert.False(scene.TileAt(3, 1).GetComponentInChildren<Spleen>().enabled);
        Assert.Equal("Worried", Emotion(scene.Characters.tove));
        Assert.Equal("Scared", Emotion(scene.Characters.playerCharacter));
        // At 1.1 s in total the end-of-level prompt window is open.
        Host.RunFor(0.6f);
        Assert.True(prompt.interfaceElement.IsWindowVisible());
        // By 3.1 s the camera has reached the perspective field of view of 30. It looks at
        // cameraZoomTarget on the ground plane, and the palette has reached black.
        Host.RunFor(2f);
        Assert.Equal(30f, scene.Camera.fieldOfView);
        Near(new Vector3(3f, 0f, 2f), scene.LookPoint());
        Assert.Equal(Color.black, PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Paper));

        ReadThrough(prompt.interfaceElement);
        // The door opens only after the prompt has been read through.
        c.TriggerDoorOpenEvent();
        Host.RunFor(0.5f);
        // The door animator's "doorOpen" float is rising. The level is then expected to load the
        // NextLevel scene registered as the door's target.
        Assert.True(scene.At<EndOfLevelInteractable>(5, 2).animator.GetFloat("doorOpen") > 0f);
        Assert.True(NextLevelLoads());
        NoErrors();
    }

    /// <summary>
    /// The spleens gather on the player while the director runs, and the player is expected to look
    /// Determined by the time the prompt opens. Then the spleens and every part of the player
    /// shrink together, and reading the text ends the level.
    /// </summary>
    [Fact]
    public void Chapter4EndingSpleensCloseInShrinkWithThePlayerAndTheDoorEndsTheLevel()
    {
        CustomLogic_Chapter_4_Ending c = null;
        var scene = Load("#######/#oTPoD#/#ooooX#/#######", s =>
        {
            // Shadow and Outline join Visuals as children of the player, so the shrink is checked
            // on three parts.
            s.Put('P', Character<PlayerTile>("Player", p => { Child(p.transform, "Shadow"); Child(p.transform, "Outline"); }));
            s.Put('T', Character("Tove"));
            s.Put('D', Door());
            s.Put('X', Prompt());
            // A 6 s timeline on the level root. The test expects most of it to have played before
            // the prompt appears.
            var director = Director(s.Root.gameObject, 6);
            c = s.Add<CustomLogic_Chapter_4_Ending>(c =>
            {
                c.camera = s.Camera;
                c.textTileCoords = new Vector2Int(5, 1);
                c.doorTileCoords = new Vector2Int(5, 2);
                // The two hidden spleens start at (0.5,0,0.5) and (6.5,0,3.5), the outer corners
                // of the 7 by 4 map.
                c.spleenComponentsToMoveTowardsPlayer = new List<Spleen> { s.HiddenSpleen(new Vector3(0.5f, 0, 0.5f)), s.HiddenSpleen(new Vector3(6.5f, 0, 3.5f)) };
                c.director = director;
                c.lerpColorPalettes_1 = s.Blender(Color.gray);
                c.lerpColorPalettes_2 = s.Blender(Color.black);
                c.toveBaseVisuals = s.Pose(true);
                c.toveConfused_Left = s.Pose(false);
                c.toveConfused_Right = s.Pose(false);
                // leftCoords (2,2) is Tove's own tile, so the left confused pose is the one
                // expected to show.
                c.leftCoords = new Vector2Int(2, 2);
                c.rightCoords = new Vector2Int(4, 2);
            });
        });
        Host.RunFor(0.2f);
        var prompt = scene.At<TextPrompt>(5, 1);
        var player = scene.TileAt(3, 2);
        // Captured before the shrink, so each part's world scale can be checked afterwards.
        var parts = Enumerable.Range(0, player.transform.childCount).Select(i => player.transform.GetChild(i)).ToList();

        c.TriggerMoveSpleensToPlayerTile();
        Host.Step();
        Assert.All(c.spleenComponentsToMoveTowardsPlayer, s => Assert.True(s.gameObject.activeSelf));
        Assert.Equal("Scared", Emotion(scene.Characters.playerCharacter));
        // Up to 600 frames are allowed for the gathering to reach the prompt.
        Assert.True(Host.RunUntil(() => prompt.interfaceElement.IsWindowVisible(), 600));
        Assert.Equal(3f, scene.Camera.orthographicSize);
        Assert.Equal("Determined", Emotion(scene.Characters.playerCharacter));
        Assert.Equal("Struggle", Emotion(scene.Characters.tove));
        Assert.True(c.director.time > 5.5);
        // The player stands at (3.5,0,2.5). Eight tenths of the way from (0.5,0,0.5) gives
        // (2.9,0,2.1), where the first spleen is expected to stop.
        Near(Vector3.Lerp(new Vector3(0.5f, 0, 0.5f), player.transform.position, 0.8f), c.spleenComponentsToMoveTowardsPlayer[0].transform.position);

        c.SetToveConfused();
        c.ShrinkSpleens();
        // 1.6 s covers the shrink.
        Host.RunFor(1.6f);
        // The base pose is hidden and only the left confused pose is shown, since the right
        // coordinates (4,2) hold no Tove.
        Assert.False(c.toveBaseVisuals.GetChild(0).gameObject.activeSelf);
        Assert.True(c.toveConfused_Left.GetChild(0).gameObject.activeSelf);
        Assert.False(c.toveConfused_Right.GetChild(0).gameObject.activeSelf);
        // lossyScale includes the parent's scale, so a part only passes if the player shrank along
        // with it.
        Assert.All(parts, part => Assert.True(part.lossyScale.x < 0.05f, part.name));
        Assert.All(c.spleenComponentsToMoveTowardsPlayer, s => Assert.True(s.transform.localScale.x < 0.05f));
        Assert.Equal(Color.black, PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Paper));

        ReadThrough(prompt.interfaceElement);
        Assert.True(NextLevelLoads());
        NoErrors();
    }

    /// <summary>
    /// Stepping onto the button trades the floor leaves for held ones. The display calls then hand
    /// one leaf to Tove, and the camera zooms onto the pair and back.
    /// </summary>
    [Fact]
    public void Chapter4Level3LeavesArePickedUpOnTheButtonAndTheCameraZoomsOnThePair()
    {
        CustomLogic_Chapter_4_Level_3 c = null;
        // The player starts at (1,1) and Tove at (2,2). The button is the 'o' cell at (2,1).
        var scene = Load("######/#oToo#/#Pooo#/######", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('T', Character("Tove"));
            c = s.Add<CustomLogic_Chapter_4_Level_3>(c =>
            {
                c.camera = s.Camera;
                c.targetOffset = Vector3.right;
                c.buttonCoords = new Vector2Int(2, 1);
                c.floorLeaf_1 = s.Thing("Floor Leaf 1");
                c.floorLeaf_2 = s.Thing("Floor Leaf 2");
                c.playerHeldLeaf_1 = s.Thing("Held Leaf 1", false);
                c.playerHeldLeaf_2 = s.Thing("Held Leaf 2", false);
                c.toveLeaf = s.Thing("Tove Leaf", false);
            });
        });
        Host.RunFor(0.2f);
        float startSize = scene.Camera.orthographicSize;

        // Dragging the player onto the button at (2,1) hides both floor leaves and shows both held
        // leaves.
        Assert.True(scene.Level.Drag(1, 1, Vector2.right));
        Assert.False(c.floorLeaf_1.gameObject.activeSelf || c.floorLeaf_2.gameObject.activeSelf);
        Assert.True(c.playerHeldLeaf_1.gameObject.activeSelf && c.playerHeldLeaf_2.gameObject.activeSelf);
        c.DisplayPlayerHoldsOneLeaf();
        c.DisplayToveHoldsLeaf();
        // After the hand-over the player holds one leaf and Tove shows hers.
        Assert.False(c.playerHeldLeaf_2.gameObject.activeSelf);
        Assert.True(c.toveLeaf.gameObject.activeSelf);

        c.StartZoomIn();
        Host.RunFor(3.1f);
        // Input stays locked while zoomed in.
        Assert.False(InputManager.Instance.AllowInteract);
        Assert.Equal(3f, scene.Camera.orthographicSize);
        // The player at (2.5,1.5) and Tove at (2.5,2.5) meet at (2.5,2). Adding targetOffset
        // (1,0,0) gives the expected (3.5,2).
        Near(new Vector3(3.5f, 0.5f, 2f), scene.LookPoint(0.5f));
        c.EndZoomIn();
        Host.RunFor(3.1f);
        Assert.Equal(startSize, scene.Camera.orthographicSize);
        // (3,2) is the centre of the 6 by 4 map.
        Near(new Vector3(3f, 0.25f, 2f), scene.LookPoint(0.25f));
        NoErrors();
    }

    /// <summary>
    /// The snowman shows the saved face and cloth. Melting records a blackboard flag, and hugging
    /// swaps Tove's visuals for the hug visuals and back.
    /// </summary>
    [Fact]
    public void Chapter5Level4SnowmanWearsTheSavedFaceAndClothMeltsAndToveHugs()
    {
        CharacterCreationScriptableObject faces = FaceLibrary("Idle", "Idle Happy");
        CustomLogic_Chapter_5_Level_4 c = null;
        Sprite[] cloths = null;
        // The save data is created and filled before Load, so the values are in place when the
        // logic wakes up.
        var save = Make<SaveDataManager>();
        save.AddValue("PLAYER_FACE", 1);
        save.AddValue("PLAYER_CLOTH", 1);
        var scene = Load("#####/#PoT#/#####", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('T', Character("Tove"));
            c = s.Add<CustomLogic_Chapter_5_Level_4>(c =>
            {
                c.snowmanFace = s.Thing("Snowman Face").gameObject.AddComponent<SpriteRenderer>();
                c.snowmanBody = s.Thing("Snowman Body").gameObject.AddComponent<SpriteRenderer>();
                c.faceLibrary = faces;
                // ClothLibrary returns its two sprites in order, so cloths[1] is the sprite of the
                // second prefab.
                c.clothPrefabLibrary = ClothLibrary(out cloths);
                c.meltAnimationComponent = s.Thing("Snowman").gameObject.AddComponent<Animation>();
                c.meltAnimationComponent.clip = new AnimationClip { name = "Melt", length = 2f };
                c.recordDataValue = s.Thing("Record").gameObject.AddComponent<RecordDataValue>();
                // The key the melt is expected to set to true in the save data.
                c.recordDataValue.blackboardKey = "SnowmanMelted";
                c.toveHugVisuals = s.Thing("Hug", false);
            });
        });
        // No frame runs between Load and these asserts. The face (set 1, "Idle Happy") and cloth 1
        // are already applied by then.
        Assert.Same(faces.texturesList[1].sprites[1], c.snowmanFace.sprite);
        Assert.Same(cloths[1], c.snowmanBody.sprite);

        c.PlayMeltAnimation();
        Host.Step();
        Assert.True(c.meltAnimationComponent.isPlaying);
        // After one frame the melt clip is playing and the flag is saved.
        Assert.True(SaveDataManager.Instance.CheckSavedBool("SnowmanMelted"));

        // Tove is at (3,1). Her Visuals child is the one hidden during the hug.
        var toveVisuals = scene.TileAt(3, 1).transform.Find("Visuals").gameObject;
        c.StartHugging();
        Assert.False(toveVisuals.activeSelf);
        Assert.True(c.toveHugVisuals.gameObject.activeSelf);
        c.StopHugging();
        Assert.True(toveVisuals.activeSelf);
        Assert.False(c.toveHugVisuals.gameObject.activeSelf);
        NoErrors();
    }

    /// <summary>
    /// The camera zooms onto Tove and Bruna with the minimum size off. Changing the palette stops
    /// both snow systems and blends to black, and the end call zooms back to the level view.
    /// </summary>
    [Fact]
    public void Chapter5Level6ZoomsOnToveAndBrunaStopsTheSnowAndSwapsThePalette()
    {
        CustomLogic_Chapter_5_Level_6 c = null;
        var scene = Load("######/#oooo#/#ToBo#/######", s =>
        {
            s.Put('T', Character("Tove"));
            s.Put('B', Character("Bruna"));
            s.MinimumCameraSize();
            var blender = s.Blender(Color.black);
            c = s.Add<CustomLogic_Chapter_5_Level_6>(c =>
            {
                c.brunaCoords = new Vector2Int(3, 1);
                c.camera = s.Camera;
                // Both zoom stages take 1 s, so 1.1 s waits cover each.
                c.cameraZoomInTime = c.cameraZoomOutTime = 1f;
                c.bigSnowParticles = s.Thing("Big Snow").gameObject.AddComponent<ParticleSystem>();
                c.smallSnowParticles = s.Thing("Small Snow").gameObject.AddComponent<ParticleSystem>();
                c.lerpColorPalettes = blender;
            });
        });
        // Started by hand so that ChangePalette stopping them can be seen.
        c.bigSnowParticles.Play();
        c.smallSnowParticles.Play();
        Host.RunFor(0.2f);
        float startSize = scene.Camera.orthographicSize;
        var minimumSize = scene.Camera.GetComponent<SetMinimumCameraSize>();

        c.StartCameraZoom();
        Host.Step();
        Assert.False(minimumSize.enabled);
        Host.RunFor(1.1f);
        Assert.True(minimumSize.enabled);
        // The zoomed size is 3.4. The minimum size is re-enabled once the zoom-in is over.
        Assert.Equal(3.4f, scene.Camera.orthographicSize);
        // Tove at (1.5,1.5) and Bruna at (3.5,1.5) have the midpoint (2.5,1.5).
        Near(new Vector3(2.5f, 0.5f, 1.5f), scene.LookPoint(0.5f));

        c.ChangePalette();
        // The snow stops and the paper turns black straight after the call, with no frame in
        // between.
        Assert.False(c.bigSnowParticles.isPlaying || c.smallSnowParticles.isPlaying);
        Assert.Equal(Color.black, PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Paper));

        c.EndCameraZoom();
        Host.RunFor(1.1f);
        Assert.Equal(startSize, scene.Camera.orthographicSize);
        // (3,2) is the centre of the 6 by 4 map.
        Near(new Vector3(3f, 0.25f, 2f), scene.LookPoint(0.25f));
        NoErrors();
    }

    /// <summary>
    /// The camera turns to the picture frame without any call, then to Bruna and the frame. Bruna
    /// fades in two steps.
    /// </summary>
    [Fact]
    public void Chapter7Level7CameraTurnsToThePictureFrameAndBrunaFades()
    {
        CustomLogic_Chapter_7_Level_7 c = null;
        float startSize = 0f;
        // Registered before Load, so it records the main camera's size as the level scene loads.
        // The later targets are fractions of that size.
        SceneManager.sceneLoaded += (_, _) => startSize = Camera.main.orthographicSize;
        var scene = Load("######/#oooo#/#ToBo#/######", s =>
        {
            s.Put('T', Character("Tove"));
            s.Put('B', Character("Bruna"));
            c = s.Add<CustomLogic_Chapter_7_Level_7>(c =>
            {
                c.camera = s.Camera;
                c.pictureFrame = s.Thing("Picture Frame");
                c.pictureFrame.position = new Vector3(4f, 1f, 3f);
                c.pictureFrameTargetOrthoSizePercent = 0.8f;
                c.brunaAndPictureFrameTargetOrthoSizePercent = 0.5f;
                c.pictureFrameZoomDuration = c.brunaAndPictureFrameZoomDuration = 2f;
                c.fadeOutDuration = 1f;
            });
        });

        // 2.4 s after loading, the 2 s zoom to the frame is over. The camera shows 0.8 of the
        // start size around the frame at (4,1,3).
        Host.RunFor(2.4f);
        Assert.Equal(startSize * 0.8f, scene.Camera.orthographicSize, 0.02f);
        Near(new Vector3(4f, 1f, 3f), scene.LookPoint(1f), 0.2f);
        c.LookAtBrunaAndPictureFrame();
        Host.RunFor(2.1f);
        Assert.Equal("Teary", Emotion(scene.Characters.bruna));
        Assert.Equal(startSize * 0.5f, scene.Camera.orthographicSize, 0.02f);
        // Bruna's centre (3.5,1.5) and the frame's (4,3) have the midpoint (3.75,2.25). The zoom
        // size is half the start size.
        Near(new Vector3(3.75f, 1f, 2.25f), scene.LookPoint(1f), 0.2f);

        // Includes inactive sprites, so every part of Bruna is checked.
        var sprites = scene.TileAt(3, 1).GetComponentsInChildren<SpriteRenderer>(true);
        c.FadeOutBruna_1();
        Host.RunFor(1.1f);
        // The first fade leaves an alpha of 0.3.
        Assert.All(sprites, r => Assert.Equal(0.3f, r.material.GetFloat("_Alpha"), 0.001f));
        c.FadeOutBruna_2();
        Host.RunFor(1.1f);
        Assert.All(sprites, r => Assert.Equal(0f, r.material.GetFloat("_Alpha")));
        // After the second fade both alpha and alpha-to-coverage are 0.
        Assert.All(sprites, r => Assert.Equal(0f, r.material.GetFloat("_AlphaToCoverage")));
        NoErrors();
    }

    /// <summary>
    /// The prompt opens only when Tove and Exupery stand on both marked spots. After the text,
    /// Sendak's reveal shows his exit, enables its trigger and unlocks his tile.
    /// </summary>
    [Fact]
    public void Chapter10Level0PromptsWhenToveAndExuperyStandOnBothSpotsThenRevealsAndUnlocksSendak()
    {
        CustomLogic_Chapter_10_Level_0 c = null;
        // Row "#XoGoS#" is y 3, holding the prompt at (1,3), the exit at (3,3) and Sendak at
        // (5,3). Tove is at (1,2) and Exupery at (3,2).
        var scene = Load("#######/#XoGoS#/#ToEoo#/#ooooo#/#######", s =>
        {
            s.Put('T', Character("Tove"));
            s.Put('E', Character("Exupery"));
            // Sendak starts Immovable, and the unlock must make him Movable.
            s.Put('S', Character<PlayerTile>("Sendak", t => t.tileState = Tile.TileState.Immovable));
            s.Put('X', Prompt());
            // The exit's trigger starts disabled, and its Visuals child is scaled up during the
            // reveal.
            s.Put('G', Prefab<ImmovableTile>("Sendak Exit", i => { i.gameObject.AddComponent<PlayerBoundsTrigger>(); Child(i.transform, "Visuals"); }));
            c = s.Add<CustomLogic_Chapter_10_Level_0>(c =>
            {
                c.textPromptTileCoords = new Vector2Int(1, 3);
                c.sendakEndOfLevelTileCoords = new Vector2Int(3, 3);
                c.sendakVisualsBogey = s.Thing("Sendak Visuals");
                c.firstEndOfLevelCoords = new Vector2Int(2, 2);
                c.secondEndOfLevelCoords = new Vector2Int(4, 2);
            });
        });
        Host.RunFor(0.3f);
        var prompt = scene.At<TextPrompt>(1, 3);
        var exit = scene.ImmovableAt(3, 3);
        // Disabled until the reveal.
        Assert.False(exit.GetComponent<PlayerBoundsTrigger>().enabled);

        Assert.True(scene.Level.Drag(2, 2, Vector2.left));
        // One drag does not fill both spots, so no window yet.
        Assert.False(prompt.interfaceElement.IsWindowVisible());
        Assert.True(scene.Level.Drag(1, 2, Vector2.right));
        Assert.True(scene.Level.Drag(1, 2, Vector2.right));
        // After the two further drags both spots are taken and the prompt shows.
        Assert.True(prompt.interfaceElement.IsWindowVisible());

        ReadThrough(prompt.interfaceElement);
        c.StartRevealSendak();
        Host.RunFor(0.3f);
        c.CompleteRevealSendak();
        c.RevealSendakEndOfLevelTrigger();
        Host.RunFor(0.6f);
        c.UnlockSendakTile();
        // The reveal is expected to leave the visuals object at local (-1,0.25,0).
        Near(new Vector3(-1f, 0.25f, 0f), c.sendakVisualsBogey.localPosition);
        Assert.True(exit.GetComponent<PlayerBoundsTrigger>().enabled);
        // The exit's first child, Visuals, has grown to nearly full size.
        Assert.True(exit.transform.GetChild(0).localScale.x > 0.95f);
        Assert.Equal(Tile.TileState.Movable, scene.TileAt(5, 3).tileState);
        Assert.True(InputManager.Instance.AllowInteract);
        NoErrors();
    }

    /// <summary>
    /// The camera moves to all three characters, then to Exupery, then to Tove and Sendak, while
    /// Exupery fades.
    /// </summary>
    [Fact]
    public void Chapter10Level8CameraLooksAtTheCharactersAndExuperyFades()
    {
        CustomLogic_Chapter_10_Level_8 c = null;
        var scene = Load("######/#ToSo#/#oEoo#/######", s =>
        {
            s.Put('T', Character("Tove"));
            s.Put('E', Character("Exupery"));
            s.Put('S', Character("Sendak"));
            // All three look times are 1 s.
            c = s.Add<CustomLogic_Chapter_10_Level_8>(c => c.lookAtCharactersTime = c.lookAtExuperyTime = c.lookAtToveSendakTime = 1f);
        });
        Host.RunFor(0.3f);

        c.DoLookAtCharacters();
        c.DoFadeOutExupery();
        Host.RunFor(1.1f);
        // The average of Tove (1.5,2.5), Sendak (3.5,2.5) and Exupery (2.5,1.5) is x 2.5, z 6.5/3,
        // which is 2.5 - 1/3.
        Near(new Vector3(2.5f, 0.5f, 2.5f - 1f / 3f), scene.LookPoint(0.5f));
        c.DoLookAtExupery();
        Host.RunFor(0.5f);
        c.DoLookAtToveAndSendak();
        Host.RunFor(1.1f);
        // Tove and Sendak alone meet at (2.5,2.5).
        Near(new Vector3(2.5f, 0.5f, 2.5f), scene.LookPoint(0.5f));

        var sprites = scene.TileAt(2, 1).GetComponentsInChildren<SpriteRenderer>();
        // About 2.6 s into the fade the alpha is between 0.55 and 0.7. After 3.5 s more it is 0.
        Assert.All(sprites, r => Assert.InRange(r.material.GetFloat("_Alpha"), 0.55f, 0.7f));
        Host.RunFor(3.5f);
        Assert.All(sprites, r => Assert.Equal(0f, r.material.GetFloat("_Alpha")));
        NoErrors();
    }

    /// <summary>
    /// The moon camera renders into a screen-sized texture that the window's material samples. The
    /// intro text opens with input locked.
    /// </summary>
    [Fact]
    public void Chapter11Level1ShowsTheMoonThroughTheWindowAndTheIntroText()
    {
        CustomLogic_Chapter_11_Level_1 c = null;
        var scene = Load("#####/#PoX#/#####", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('X', Prompt());
            c = s.Add<CustomLogic_Chapter_11_Level_1>(c =>
            {
                c.moonCamera = s.Thing("Moon Camera").gameObject.AddComponent<Camera>();
                c.windowSpriteRenderer = s.Thing("Window").gameObject.AddComponent<SpriteRenderer>();
                c.windowSpriteRenderer.sharedMaterial = new Material(Shader.Find("Window"));
                c.textTileCoords = new Vector2Int(3, 1);
            });
        });
        // The render target is created by the logic during setup, before any frame runs.
        RenderTexture moon = c.moonCamera.targetTexture;
        Assert.Equal((Screen.width, Screen.height), (moon.width, moon.height));
        // material returns the renderer's own instance. The moon texture is expected on it under
        // "_ScreenSpaceTex".
        Assert.Same(moon, c.windowSpriteRenderer.material.GetTexture("_ScreenSpaceTex"));

        c.TriggerIntroText();
        // Two frames are enough for the prompt window to open.
        Host.Run(2);
        Assert.True(scene.At<TextPrompt>(3, 1).interfaceElement.IsWindowVisible());
        Assert.False(InputManager.Instance.AllowInteract);
        NoErrors();
    }

    /// <summary>
    /// Input stays locked until the intro text has been read through.
    /// </summary>
    [Fact]
    public void Chapter12Level0HoldsInputUntilTheIntroTextHasBeenRead()
    {
        var scene = Load("#####/#PoX#/#####", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('X', Prompt());
        });
        // Added after Load rather than in the build callback, once the map tiles already exist.
        var c = scene.Add<CustomLogic_Chapter_12_Level_0>(c => c.textTileCoords = new Vector2Int(3, 1));
        Host.RunFor(0.6f);
        // Forced back on to show that the logic clears it again each frame while the text is
        // unread.
        InputManager.Instance.AllowInteract = true;
        Host.Step();
        Assert.False(InputManager.Instance.AllowInteract);

        c.TriggerIntroText();
        var prompt = scene.At<TextPrompt>(3, 1);
        Assert.True(prompt.interfaceElement.IsWindowVisible());
        ReadThrough(prompt.interfaceElement);
        // Reading to the end gives input back.
        Assert.True(InputManager.Instance.AllowInteract);
        NoErrors();
    }

    /// <summary>
    /// Pushing Sendak onto the button locks him in place and hides the fake exit. About a second
    /// later his prompt opens through its button.
    /// </summary>
    [Fact]
    public void Chapter12Level8LocksSendakOnTheButtonAndOpensHisPrompt()
    {
        CustomLogic_Chapter_12_Level_8 c = null;
        // Sendak is at (1,2), the button is the 'o' at (2,2) and the fake exit is at (4,3).
        var scene = Load("######/#oooF#/#Sooo#/#oooo#/######", s =>
        {
            s.Put('S', Character<PlayerTile>("Sendak", t => t.gameObject.AddComponent<TextPrompt>().textStrings = Text("LevelScript/Sign")));
            s.Put('F', Prefab<ImmovableTile>("Fake Exit"));
            c = s.Add<CustomLogic_Chapter_12_Level_8>(c =>
            {
                c.sendakCoords = new Vector2Int(1, 2);
                c.buttonCoords = new Vector2Int(2, 2);
                c.fakeEndOfLevelTriggerCoords = new Vector2Int(4, 3);
            });
        });
        Host.RunFor(0.3f);
        var sendak = (PlayerTile)scene.TileAt(1, 2);
        var fake = scene.ImmovableAt(4, 3);
        int presses = 0;
        // Counts clicks on the prompt's interface button. Exactly one is expected, showing the
        // prompt was opened by pressing it once.
        sendak.GetComponent<TextPrompt>().interfaceElement.button.buttonComponent.onClick.AddListener(() => presses++);

        Assert.True(scene.Level.Drag(1, 2, Vector2.right));
        TileManager.Instance.RefreshTiles(); // a second settle within the 0.1 s recheck
        Host.RunFor(0.2f);
        // 0.2 s after the drag Sendak is locked: he cannot interact and is Immovable.
        Assert.True(c.sendakLockedInPlace);
        Assert.False(sendak.canInteract);
        Assert.Equal(Tile.TileState.Immovable, sendak.tileState);
        Assert.False(fake.gameObject.activeSelf);
        // The prompt is still closed at this point. It appears within the following second.
        Assert.False(sendak.GetComponent<TextPrompt>().interfaceElement.IsWindowVisible());
        Host.RunFor(1f);
        Assert.True(sendak.GetComponent<TextPrompt>().interfaceElement.IsWindowVisible());
        Assert.Equal(1, presses);
        NoErrors();
    }

    /// <summary>
    /// Placing Tove on the goal shows the unplug prompt and the plug wobbles and pulls free,
    /// starting the director. Sendak is then swapped to the far corner, the tubes fade, and the
    /// camera turns to Tove.
    /// </summary>
    [Fact]
    public void Chapter13Level7UnplugsSwapsSendakDeSpleensAndLooksAtTove()
    {
        CustomLogic_Chapter_13_Level_7 c = null;
        // The first layer holds the tiles: Tove at (1,1), Sendak at (3,1), the prompts at (11,2)
        // and (12,2), and the swap tile 'W' at (16,0). The second layer only puts the goal 'G' at
        // (2,1).
        var scene = Load("##################/#ooooooooooUYRDoo#/#ToSooooooooooooo#/################W#"
                         + "|................../................../..G.............../..................", s =>
        {
            s.Put('T', Character("Tove"));
            s.Put('S', Character("Sendak"));
            s.Put('R', Reflection());
            s.Put('D', Door());
            s.Put('U', Prompt("Unplug"));
            s.Put('Y', Prompt("End Of Sequence"));
            s.Put('W', Prefab<Tile>("Swap"));
            s.Put('G', Prefab<ImmovableTile>("Goal"));
            var director = Director(s.Root.gameObject, 3);
            // Each renderer gets its own material, with a shader named like the object, so the
            // material values can be read afterwards.
            MeshRenderer Renderer(string name) { var r = s.Thing(name).gameObject.AddComponent<MeshRenderer>(); r.sharedMaterial = new Material(Shader.Find(name)); return r; }
            c = s.Add<CustomLogic_Chapter_13_Level_7>(c =>
            {
                c.camera = s.Camera;
                c.unplugAnimator = s.Thing("Plug").gameObject.AddComponent<Animator>();
                c.spleenDisappearSequenceDirector = director;
                c.unplugTextTileCoords = new Vector2Int(11, 2);
                c.endOfSequenceTextTileCoords = new Vector2Int(12, 2);
                c.spleenTubeMaterialRenderer = Renderer("Tubes");
                c.fadeQuadRenderer = Renderer("Fade Quad");
            });
        });
        Host.RunFor(0.2f);
        var unplug = scene.At<TextPrompt>(11, 2).interfaceElement;
        var endOfSequence = scene.At<TextPrompt>(12, 2).interfaceElement;
        Tile sendak = scene.TileAt(3, 1);
        // The fade quad starts with a pinhole size of 1.
        Assert.Equal(1f, c.fadeQuadRenderer.sharedMaterial.GetFloat("_PinholeSize"));

        // Moves Tove onto the goal at (2,1), after which the unplug button appears.
        Assert.True(scene.Level.Drag(1, 1, Vector2.right));
        Assert.True(unplug.IsButtonVisible());
        c.PlayWobblePlugAnimation();
        // Wobbling sets the animator's "UnplugSequence" to 1, and unplugging sets it to 2 and
        // locks input.
        Assert.Equal(1, c.unplugAnimator.GetInteger("UnplugSequence"));
        c.PlayUnplugAnimation();
        Host.Step();
        Assert.Equal(2, c.unplugAnimator.GetInteger("UnplugSequence"));
        Assert.False(InputManager.Instance.AllowInteract);
        // The plug's state is polled each physics step for its last 1%: frames and steps of 5 ms catch it.
        Time.fixedDeltaTime = 0.005f;
        // At most 400 steps of 5 ms, which is 2 s of simulated time, for the director to start.
        for (int i = 0; i < 400 && c.spleenDisappearSequenceDirector.state != PlayState.Playing; i++) Host.Step(0.005f);
        // The usual physics step is restored for the rest of the test.
        Time.fixedDeltaTime = 0.02f;
        Assert.Equal(PlayState.Playing, c.spleenDisappearSequenceDirector.state);
        Host.RunFor(1.1f);
        // Sendak now holds the swap tile's place (16,0), centred at (16.5,0,0.5).
        Assert.Same(sendak, scene.TileAt(16, 0));
        Assert.Equal(new Vector3(16.5f, 0, 0.5f), sendak.transform.position);
        Assert.Equal("Happy", Emotion(scene.Characters.tove));
        Host.RunFor(1f);
        Assert.True(endOfSequence.IsWindowVisible());
        ReadThrough(endOfSequence);
        Host.RunFor(2f);
        // 2 s after the text is read the tubes' opacity is 0.
        Assert.Equal(0f, c.spleenTubeMaterialRenderer.sharedMaterial.GetFloat("_Opacity"));

        c.PlayDeSpleenSequence();
        c.LookAtTove();
        Host.RunFor(3.1f);
        // The end-of-sequence window is open again during the de-spleen sequence.
        Assert.True(endOfSequence.IsWindowVisible());
        Host.RunFor(6f);
        Near(new Vector3(9.5f, 0.5f, 12.5f), scene.LookPoint(0.5f), 0.2f);
        // After 9.1 s in total the camera looks at (9.5,0.5,12.5) with a field of view of 45.
        Assert.Equal(45f, scene.Camera.fieldOfView, 0.2f);
        NoErrors();
    }

    /// <summary>
    /// Entering the zone scrubs the timeline to its share of the length and shows the zone's text
    /// with input locked. The saved season then picks the palette, which blends over 3 s.
    /// </summary>
    [Fact]
    public void Chapter15ZoneCameraScrubsTheTimelineShowsZoneTextAndTheSeasonPalette()
    {
        CustomLogic_Chapter_15 c = null;
        var seasons = new[] { Palette(Color.green), Palette(Color.yellow), Palette(Color.red), Palette(Color.white) };
        var scene = Load("######/#oooo#/#Tooo#/######", s =>
        {
            s.Put('T', Character("Tove"));
            var zone = s.Thing("Zone");
            zone.position = new Vector3(2.5f, 0, 1.5f);
            // A 20 s timeline. The zone's 0.25 puts the director at 5 s.
            var director = Director(s.Root.gameObject, 20);
            c = s.Add<CustomLogic_Chapter_15>(c =>
            {
                c.director = director;
                // The zone object's position (2.5,0,1.5) is the centre of tile (2,1). Two text
                // blocks are given, so ReadThrough taps past both.
                c.triggerVolumes.Add(new CustomLogic_Chapter_15.CameraArea { triggerVolume = zone, timelinePercent = 0.25f, textStrings = Text("LevelScript/Sign", "LevelScript/More") });
                c.characterCoords = new Vector2Int(1, 1);
                (c.springPalette, c.summerPalette, c.autumnPalette, c.winterPalette) = (seasons[0], seasons[1], seasons[2], seasons[3]);
            });
        });
        Host.RunFor(0.2f);
        // The zone text has an interface element with no interactable, and exactly one such
        // element must exist.
        var element = scene.Interface.interactableInterfaceElements.Single(e => e.interactable == null);

        // Moves Tove from (1,1) into the zone tile (2,1).
        Assert.True(scene.Level.Drag(1, 1, Vector2.right));
        Host.RunFor(1.4f);
        // 0.25 of 20 s is 5.0, checked to 3 decimal places.
        Assert.Equal(5.0, c.director.time, 3);
        Assert.True(element.IsWindowVisible());
        Assert.True(c.triggerVolumes[0].hasDisplayedText);
        Assert.False(InputManager.Instance.AllowInteract);
        ReadThrough(element);
        Assert.True(InputManager.Instance.AllowInteract);

        // Season 2 is expected to choose the autumn (red) palette.
        SaveDataManager.Instance.AddValue("PLAYER_SEASON", 2);
        c.ActivateSeasonPalette();
        Host.Step();
        Assert.Same(seasons[2], scene.Post.colorPalette);
        // The blend speed is set to 3 for the change. After 3.6 s it is back to 0 and the paper is
        // red.
        Assert.Equal(3f, scene.Post.blendSpeedInSeconds);
        Assert.Equal(RevealText.ForceTextWindowCorner.TopRight, element.textWindow.revealText.forceTextWindowCorner);
        Host.RunFor(3.6f);
        Assert.Equal(0f, scene.Post.blendSpeedInSeconds);
        Assert.Equal(Color.red, PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Paper));
        NoErrors();
    }

    /// <summary>
    /// Season indexes 0 to 3 choose spring, summer, autumn or winter; no saved season is expected
    /// to give spring. An expected value of -1 marks a season outside that range, which must leave
    /// the palette that was current untouched.
    /// </summary>
    [Theory]
    [InlineData(null, 0)]
    [InlineData(3, 3)]
    [InlineData(9, -1)]
    public void Chapter15SeasonPaletteFollowsTheSavedSeasonAndKeepsTheCurrentOneOtherwise(int? season, int expected)
    {
        CustomLogic_Chapter_15 c = null;
        var seasons = new[] { Palette(Color.green), Palette(Color.yellow), Palette(Color.red), Palette(Color.white) };
        var scene = Load("####/#To#/####", s =>
        {
            // A blue palette is set before the logic starts, so a kept palette can be told apart
            // from the four seasons.
            s.Post.colorPalette = Palette(Color.blue);
            c = s.Add<CustomLogic_Chapter_15>(c =>
            {
                c.director = Director(c.gameObject, 1);
                (c.springPalette, c.summerPalette, c.autumnPalette, c.winterPalette) = (seasons[0], seasons[1], seasons[2], seasons[3]);
            });
        });
        Host.RunFor(0.2f);
        // Read after start-up, so "current" is whatever the logic left in place.
        ColorPaletteScriptableObject current = scene.Post.colorPalette;
        if (season != null) SaveDataManager.Instance.AddValue("PLAYER_SEASON", season.Value);

        c.ActivateSeasonPalette();
        // Same is used, so the exact palette object must match.
        Assert.Same(expected < 0 ? current : seasons[expected], scene.Post.colorPalette);
    }

    /// <summary>
    /// Tove fades over 1 s. Ending the level partway through must not reset the fade; it locks
    /// input and starts a 3 s scene fade that leads to the next level.
    /// </summary>
    [Fact]
    public void Chapter16Level5ToveFadesAndTheLevelEnds()
    {
        CustomLogic_Chapter_16_Level_5 c = null;
        var scene = Load("#####/#PoT#/#####", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('T', Character("Tove"));
            c = s.Add<CustomLogic_Chapter_16_Level_5>(c =>
            {
                c.fadeOutDuration = 1f;
                c.loadNextLevel = s.Thing("Next").gameObject.AddComponent<LoadNextLevel>();
                c.loadNextLevel.levelToLoad = new SceneReference { ScenePath = NextLevel };
            });
        });
        // All of Tove's renderers are captured so each material's alpha can be checked.
        var renderers = scene.TileAt(3, 1).GetComponentsInChildren<Renderer>();

        c.FadeOutTove();
        Host.RunFor(0.5f);
        // Halfway through the 1 s fade the alpha is about 0.5.
        Assert.All(renderers, r => Assert.InRange(r.material.GetFloat("_Alpha"), 0.4f, 0.6f));
        c.EndLevel();
        Host.RunFor(0.2f); // the fade keeps its pace
        // At 0.7 s it is about 0.3, so the fade continued at the same rate.
        Assert.All(renderers, r => Assert.InRange(r.material.GetFloat("_Alpha"), 0.2f, 0.4f));
        Host.RunFor(0.4f);
        // At 1.1 s the fade is done.
        Assert.All(renderers, r => Assert.Equal(0f, r.material.GetFloat("_Alpha")));
        Assert.False(InputManager.Instance.AllowInteract);
        Assert.Equal(3f, SceneTransitionManager.Instance.fadeTime);
        Assert.True(SceneTransitionManager.Instance.IsCurrentlyFading());
        Assert.True(NextLevelLoads());
        NoErrors();
    }

    /// <summary>
    /// Swaps the fake and real doors and binds the director's track to the fake door's animator. It
    /// also swaps Tomi so his prompt opens, and turns the raise tile under (3,1) into a Raised
    /// tile.
    /// </summary>
    [Fact]
    public void DemoLevel7BindsTheDirectorToTheDoorSwapsTilesAndInvertsTheRaiseTile()
    {
        CustomLogic_Demo_Level_7 c = null;
        // Row "#FoRoKM#" is y 2: fake door (1,2), real door (3,2), fake Tomi (5,2), real Tomi
        // (6,2). The second layer places the raise tile at (3,1), under the first layer's 'o'.
        var scene = Load("########/#FoRoKM#/#Pooooo#/########|......../......../...Q..../........", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('F', Prefab<Animator>("Fake Door", a => a.gameObject.AddComponent<Tile>()));
            s.Put('R', Door());
            s.Put('K', Prefab<Tile>("Fake Tomi"));
            s.Put('M', Prompt("Tomi"));
            s.Put('Q', Prefab<RaiseTileListener>("Raise", r =>
            {
                // The immovable tile points back to its listener, which the logic reaches through
                // the tile.
                r.gameObject.AddComponent<ImmovableTile>().raiseTileListenerComponent = r;
                r.raiseTileAnimator = r.gameObject.AddComponent<Animator>();
                r.raiseTileSfx = r.gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
                r.raiseTileSfx.Event = "event:/SFX/Raise";
                r.raiseTileBogey = Child(r.transform, "Bogey");
                r.tileLoweredParticleSystem = r.gameObject.AddComponent<ParticleSystem>();
            }));
            c = s.Add<CustomLogic_Demo_Level_7>(c =>
            {
                // The logic object's own director, with a 4 s timeline, is read back later with
                // GetComponent.
                Director(c.gameObject, 4);
                c.fakeDoorCoords = new Vector2Int(1, 2);
                c.realDoorCoords = new Vector2Int(3, 2);
                c.fakeTomiCoords = new Vector2Int(5, 2);
                c.realTomiCoords = new Vector2Int(6, 2);
                c.raiseTileCoords = new Vector2Int(3, 1);
            });
        });
        Host.RunFor(0.2f);
        var director = c.GetComponent<PlayableDirector>();
        Tile fakeDoor = scene.TileAt(1, 2), realTomi = scene.TileAt(6, 2);

        c.SwapDoorTile();
        // The doors trade positions: the fake one moves to (3.5,0,2.5) and the real one to
        // (1.5,0,2.5).
        Assert.Equal(new Vector3(3.5f, 0, 2.5f), fakeDoor.transform.position);
        Assert.Equal(new Vector3(1.5f, 0, 2.5f), scene.TileAt(3, 2).transform.position);
        c.TriggerDirector();
        // The generic binding of the timeline's first output is the fake door's Animator.
        Assert.Same(fakeDoor.GetComponent<Animator>(), director.GetGenericBinding(director.playableAsset.outputs.First().sourceObject));
        Assert.Equal(PlayState.Playing, director.state);
        Assert.False(InputManager.Instance.AllowInteract);

        c.SwapTomiTile();
        // Real Tomi now occupies (5,2), and his prompt window is open.
        Assert.Same(realTomi, scene.TileAt(5, 2));
        Assert.True(realTomi.GetComponent<TextPrompt>().interfaceElement.IsWindowVisible());

        Assert.Equal(Tile.TileState.Movable, scene.TileAt(3, 1).tileState);
        c.InvertRaiseTile();
        Host.RunFor(0.5f);
        // 0.5 s after the call, the movable tile on (3,1) is Raised.
        Assert.Equal(Tile.TileState.Raised, scene.TileAt(3, 1).tileState);
        NoErrors();
    }

    /// <summary>
    /// Unlocks and opens the door over time and plays the director in segments around two
    /// dialogues. It fades Tomi, closes the door and loads the next level through the fade
    /// material.
    /// </summary>
    [Fact]
    public void DemoLevel11UnlocksTheDoorPlaysTheSegmentsFadesTomiClosesTheDoorAndLoadsTheNextLevel()
    {
        CustomLogic_Demo_Level_11 c = null;
        var scene = Load("#######/#DoToS#/#ooooo#/#######", s =>
        {
            s.Put('D', Door());
            s.Put('T', Character("Tomi"));
            s.Put('S', Character("Sendak"));
            // Locks the only door override that BuildManagers created. The door animator's
            // "isLocked" starts true because of it.
            s.Doors.multiDoorsOverride[0].isLocked = true;
            c = s.Add<CustomLogic_Demo_Level_11>(c =>
            {
                // An 8 s timeline. The checks below expect it to pause at 3.0 s and later reach
                // 6.5 s.
                Director(c.gameObject, 8);
                c.doorCoords = new Vector2Int(1, 2);
                c.tomiCoords = new Vector2Int(3, 2);
                c.sendakCoords = new Vector2Int(5, 2);
                // Dialogue prompts sit on immovable level objects, not map tiles.
                c.dialogue_1 = s.Dialogue("Dialogue 1");
                c.dialogue_2 = s.Dialogue("Dialogue 2");
                c.fadeMaterial = new Material(Shader.Find("Fade"));
            });
        });
        Host.RunFor(0.2f);
        var door = scene.At<EndOfLevelInteractable>(1, 2).animator;
        var director = c.GetComponent<PlayableDirector>();
        Assert.True(door.GetBool("isLocked"));

        // Static: it only needs the character manager and sets Sendak to "Desperate".
        CustomLogic_Demo_Level_11.MakeSendakCry();
        Assert.Equal("Desperate", Emotion(scene.Characters.sendak));
        c.UnlockDoor();
        Assert.False(door.GetBool("isLocked"));
        Host.RunFor(1.9f);
        // 1.9 s after unlocking, "doorOpen" is between 0.45 and 0.5.
        Assert.InRange(door.GetFloat("doorOpen"), 0.45f, 0.5f);
        Host.RunFor(2.2f);
        // After 4.1 s Sendak's emotion is back to "Normal". The first dialogue opens 0.8 s later.
        Assert.Equal("Normal", Emotion(scene.Characters.sendak));
        Host.RunFor(0.8f);
        Assert.True(c.dialogue_1.interfaceElement.IsWindowVisible());
        ReadThrough(c.dialogue_1.interfaceElement);

        c.ZoomCamera();
        Host.RunFor(3.1f);
        Assert.Equal(PlayState.Paused, director.state);
        // The zoom plays the director up to 3.0 s and pauses it there while the second dialogue
        // shows.
        Assert.Equal(3.0, director.time, 1);
        Assert.True(c.dialogue_2.interfaceElement.IsWindowVisible());
        ReadThrough(c.dialogue_2.interfaceElement);

        c.FadeOutTomi();
        Host.RunFor(3.6f);
        // 3.6 s after fading starts, the director has reached 6.5 s. After a further 12.1 s all of
        // Tomi's sprites have an alpha of 0.
        Assert.Equal(6.5, director.time, 1);
        Host.RunFor(12.1f);
        Assert.All(scene.TileAt(3, 2).GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(0f, r.material.GetFloat("_Alpha")));

        c.CloseDoor();
        Host.RunFor(3.1f);
        // Closing takes "doorOpen" back to 0. The transition then uses the logic's fade material.
        Assert.Equal(0f, door.GetFloat("doorOpen"), 2);
        Assert.Same(c.fadeMaterial, SceneTransitionManager.Instance.PinholeMaterial);
        Assert.True(NextLevelLoads());
        NoErrors();
    }

    /// <summary>
    /// Ending the level locks input, hides the tile selector's first child and plays the logic's
    /// own Animation. Sendak's pose then changes, and a 3 s fade with the given material loads the
    /// next level.
    /// </summary>
    [Fact]
    public void DemoLevel12PlaysTheEndAnimationThenFadesAndLoadsTheNextLevel()
    {
        CustomLogic_Demo_Level_12 c = null;
        var scene = Load("#####/#PoS#/#####", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('S', Character("Sendak"));
            c = s.Add<CustomLogic_Demo_Level_12>(c =>
            {
                // The end clip lasts 1 s. Sendak's pose swap is checked after 1.1 s.
                c.gameObject.AddComponent<Animation>().clip = new AnimationClip { name = "Level End", length = 1f };
                c.fadeMaterial = new Material(Shader.Find("Fade"));
                c.windySendak = s.Thing("Windy Sendak").gameObject;
                c.sadSendak = s.Thing("Sad Sendak", false).gameObject;
            });
        });

        c.LevelEnd();
        Assert.False(InputManager.Instance.AllowInteract);
        // The first child of the tile selector is hidden as soon as LevelEnd is called.
        Assert.False(TileSelector.Instance.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(c.GetComponent<Animation>().isPlaying);
        Host.RunFor(1.1f);
        Assert.False(c.windySendak.activeSelf);
        Assert.True(c.sadSendak.activeSelf);
        Host.RunFor(1.5f);
        // 2.6 s after LevelEnd the transition uses fadeMaterial with a fade time of 3.
        Assert.Same(c.fadeMaterial, SceneTransitionManager.Instance.PinholeMaterial);
        Assert.Equal(3f, SceneTransitionManager.Instance.fadeTime);
        Assert.True(SceneTransitionManager.Instance.IsCurrentlyFading());
        Assert.True(NextLevelLoads());
        NoErrors();
    }

    /// <summary>
    /// The holes turn in turn into Sendak, the door and the goal. The door's button shows only once
    /// the goal is in place and the player stands on it.
    /// </summary>
    [Fact]
    public void DemoTutorialHolesBecomeSendakTheDoorAndTheGoalAndTheDoorOpensOnlyWithBoth()
    {
        CustomLogic_Demo_Tutorial c = null;
        // The second layer puts hole 'A' at (1,2), 'C' at (3,2) and 'B' at (2,1). These are the
        // triangle, square and circle coordinates given to the logic.
        var scene = Load("########/#oooSDo#/#Pooooo#/########|......../.A.C..../..B...../........", s =>
        {
            s.Put('P', Character("Player"));
            s.Put('S', Character("Sendak"));
            s.Put('D', Door());
            foreach (char hole in "ABC")
                s.Put(hole, Animated<ImmovableTile>("Hole " + hole, 0.5f, i => i.tileType = ImmovableTile.TileType.Visual));
            c = s.Add<CustomLogic_Demo_Tutorial>(c =>
            {
                c.triangleHoleCoords = new Vector2Int(1, 2);
                c.circleHoleCoords = new Vector2Int(2, 1);
                c.squareHoleCoords = new Vector2Int(3, 2);
                c.sendakTileCoords = new Vector2Int(4, 2);
                c.doorTileCoords = new Vector2Int(5, 2);
            });
        });
        Host.RunFor(0.2f);
        // After start-up the door's end-of-level coordinate has been moved to (100,100), off the 8
        // by 4 grid. This replaces the default (0,0) that BuildManagers set.
        Assert.Equal(new Vector2Int(100, 100), scene.Doors.multiDoorsOverride[0].EndOfLevelTileCoords[0]);
        Tile sendak = scene.TileAt(4, 2);
        var door = scene.At<EndOfLevelInteractable>(5, 2);

        c.ReplaceTriangleWithSendak();
        // Input is locked during each replacement and given back once it finishes.
        Assert.False(InputManager.Instance.AllowInteract);
        Host.RunFor(0.6f);
        // Sendak has moved from (4,2) into the triangle's place at (1,2).
        Assert.Same(sendak, scene.TileAt(1, 2));
        Assert.True(InputManager.Instance.AllowInteract);

        c.ReplaceSquareWithDoor();
        Host.RunFor(0.6f);
        Assert.Same(door, scene.At<EndOfLevelInteractable>(3, 2));
        // The door now sits where the square was, and the override's DoorCoords follow it. Its
        // trigger stays at (100,100,100) until the goal exists.
        Assert.Equal(new Vector2Int(3, 2), scene.Doors.multiDoorsOverride[0].DoorCoords);
        Assert.Equal(Vector3.one * 100, door.endOfLevelTriggerCoords[0]);

        c.ReplaceCircleWithEndOfLevelTile();
        Host.RunFor(0.6f);
        Assert.Equal(ImmovableTile.TileType.GoalPosition, scene.ImmovableAt(2, 1).tileType);
        // The goal replaces the circle at (2,1), and the door's trigger moves to its centre
        // (2.5,0,1.5).
        Assert.Equal(new Vector3(2.5f, 0, 1.5f), door.endOfLevelTriggerCoords[0]);
        Assert.False(door.interfaceElement.IsButtonVisible());
        // The button stays hidden until the player moves from (1,1) onto the goal at (2,1).
        Assert.True(scene.Level.Drag(1, 1, Vector2.right));
        Assert.IsType<PlayerTile>(scene.TileAt(2, 1));
        Assert.True(door.interfaceElement.IsButtonVisible());
        NoErrors();
    }
}
