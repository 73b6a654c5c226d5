/*
 * xUnit tests that build small scenes, advance a simulated frame loop through Host (Step, Run,
 * RunFor, RunUntil) and then read back what components wrote: material and shader globals,
 * Graphics.calls blits, Gizmos.drawn, camera transforms and FMOD event instances from
 * RuntimeManager. Most components are made with VisualScenes.Inactive, given their fields, then
 * switched on with Live, so their Awake already sees the wiring. State such as shader globals,
 * Graphics.calls, Host.Errors and singletons like PostProcessing.Instance is global, so each test
 * reads it only after its own setup and steps. A small MonoBehaviour records a camera's position
 * at each pre-render for the panel camera test.
 */
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Lean.Touch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static VisualScenes;

/// <summary>Colour palettes and cameras: the live palette reaching its targets, cameras that fit, follow, zoom and shake.</summary>
public class VisualPaletteAndCameraTests : EngineTest
{
    /// <summary>
    /// Only r, g and b are compared, so colours that differ only in alpha still pass; the 1e-4
    /// default absorbs float rounding and callers widen it where a frame-timed blend cannot land
    /// exactly.
    /// </summary>
    private static void AssertColor(Color expected, Color actual, float tolerance = 1e-4f)
        => Assert.True(Mathf.Abs(expected.r - actual.r) <= tolerance && Mathf.Abs(expected.g - actual.g) <= tolerance && Mathf.Abs(expected.b - actual.b) <= tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// The palette starts red/white with a one-second blend, then swaps to blue/black; three
    /// targets are checked at the start, halfway and after the blend.
    /// </summary>
    [Fact]
    public void PaletteBlendsOverItsSpeedIntoMaterialsTextAndCameraBackgrounds()
    {
        var red = Palette(Color.red, Color.white);
        var blue = Palette(Color.blue, Color.black);
        PostProcessing postProcessing = null;
        // The callback puts PostProcessing on the scene camera while the level is built, and the
        // closure keeps the reference for the palette swap below.
        LevelScene.Load(Board, s => postProcessing = AddPostProcessing(s, red, 1f));

        // Built by hand like Inactive/Live, so the renderer and its setter exist on the same
        // object before it is activated.
        var quadObject = new GameObject("Quad");
        quadObject.SetActive(false);
        var quad = quadObject.AddComponent<MeshRenderer>();
        quad.sharedMaterial = new Material(Shader.Find("Unlit/Tint"));
        var toMaterial = quadObject.AddComponent<SetColorToMatchChannel>();
        toMaterial.colorPaletteChannelToRetrieve = PostProcessing.ColorChannel.Background;
        toMaterial.rendererComponent = quad;
        quadObject.SetActive(true);
        var text = Text("Label");
        // This setter reads the Frame channel, so the text goes white with the first palette and
        // black with the second.
        Live(Inactive<SetColorToMatchChannel>("Label Colour"), c => { c.colorToUpdate = SetColorToMatchChannel.ColorToUpdate.TextComponent; c.colorPaletteChannelToRetrieve = PostProcessing.ColorChannel.Frame; c.textComponent = text; });
        // The clear-colour setter is added while the camera is still inactive, then activated with
        // Live.
        var clearCamera = Inactive<Camera>("Clear Camera");
        clearCamera.gameObject.AddComponent<SetCameraClearColor>().colorToRetrieve = SetCameraClearColor.ColorToRetrieve.background;
        Live(clearCamera);
        // One frame is enough for the first palette to reach the material tint and the text.
        Host.Step();
        AssertColor(Color.red, quad.sharedMaterial.GetColor("_Tint"));
        AssertColor(Color.white, text.color);

        postProcessing.SetColorPalette(blue);
        // Half of the one-second blend time.
        Host.RunFor(0.5f);
        Color halfway = PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Background);
        // Red (1,0,0) blended halfway toward blue (0,0,1) gives (0.5,0,0.5); 0.03 allows for frame
        // steps not landing exactly on 0.5 s.
        AssertColor(new Color(0.5f, 0f, 0.5f), halfway, 0.03f);
        // The quad must carry the same in-between colour the channel reports, not the target
        // palette's colour.
        AssertColor(halfway, quad.sharedMaterial.GetColor("_Tint"));

        // 0.5 s plus 0.6 s is 1.1 s, past the one-second blend, so the targets should hold the
        // final colours exactly.
        Host.RunFor(0.6f);
        AssertColor(Color.blue, quad.sharedMaterial.GetColor("_Tint"));
        AssertColor(Color.black, text.color);
        // The camera clear colour keeps the first palette's red after the swap, so this setter is
        // expected not to follow later palette changes.
        AssertColor(Color.red, clearCamera.backgroundColor);
    }

    /// <summary>
    /// Every target component is attached in each run, so only the selected colorToUpdate decides
    /// where the new colour lands; a zero blend time makes the change show up within one frame.
    /// </summary>
    [Theory]
    [InlineData(SetColorToMatchChannel.ColorToUpdate.ImageComponent)]
    [InlineData(SetColorToMatchChannel.ColorToUpdate.OutlineComponent)]
    [InlineData(SetColorToMatchChannel.ColorToUpdate.ShadowComponent)]
    [InlineData(SetColorToMatchChannel.ColorToUpdate.LineRendererGradient)]
    public void EachTargetKindTakesItsChannelAtOnceWhenTheBlendTimeIsZero(SetColorToMatchChannel.ColorToUpdate target)
    {
        // PostProcessing lives on its own object here and no level is loaded; it is the only
        // PostProcessing, so PostProcessing.Instance below refers to it.
        Live(Inactive<PostProcessing>("Post Processing"), p => { p.colorPalette = Palette(Color.red, Color.white); p.blendSpeedInSeconds = 0f; });
        var go = new GameObject("Target");
        go.SetActive(false);
        var setter = go.AddComponent<SetColorToMatchChannel>();
        setter.colorToUpdate = target;
        setter.colorPaletteChannelToRetrieve = PostProcessing.ColorChannel.Background;
        Image image = go.AddComponent<Image>();
        image.material = new Material(Shader.Find("UI/Tint"));
        setter.imageComponent = image;
        setter.updateShaderParameter = true;
        setter.outlineComponent = go.AddComponent<Outline>();
        setter.shadowComponent = go.AddComponent<Shadow>();
        var line = go.AddComponent<LineRenderer>();
        line.sharedMaterial = new Material(Shader.Find("Line"));
        setter.rendererComponent = line;
        setter.modifyLineRendererGradient = true;
        go.SetActive(true);
        // A camera is created so frames render; the final renderCount check confirms rendering
        // happened during the steps.
        var camera = Make<Camera>();
        Host.Step();

        // Green background replaces red; with blendSpeedInSeconds 0 the next step must write green
        // outright.
        PostProcessing.Instance.SetColorPalette(Palette(Color.green, Color.white));
        Host.Step();

        // For the line renderer rows the colour is read from the first key of the gradient.
        Color written = target switch
        {
            SetColorToMatchChannel.ColorToUpdate.ImageComponent => image.material.GetColor("_Tint"),
            SetColorToMatchChannel.ColorToUpdate.OutlineComponent => setter.outlineComponent.effectColor,
            SetColorToMatchChannel.ColorToUpdate.ShadowComponent => setter.shadowComponent.effectColor,
            _ => line.colorGradient.colorKeys[0].color
        };
        AssertColor(Color.green, written);
        // For images the Image colour is expected to change as well as the tint parameter of its
        // material, since updateShaderParameter is set.
        if (target == SetColorToMatchChannel.ColorToUpdate.ImageComponent) AssertColor(Color.green, image.color);
        Assert.True(camera.renderCount > 0);
    }

    /// <summary>
    /// Reflection drives the check over every public field, so a field added to the palette is
    /// covered without changing the test.
    /// </summary>
    [Fact]
    public void PaletteCopyFromTakesEveryColourAndResetRestoresTheDefaults()
    {
        var source = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        // Every public field is set to the same colour; SetValue with a Color would throw on a
        // field of another type, so this relies on all public fields being colours.
        foreach (var field in typeof(ColorPaletteScriptableObject).GetFields())
            field.SetValue(source, new Color(0.1f, 0.2f, 0.3f, 1f));
        var copy = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        // A fresh instance serves as the reference for the default values.
        var defaults = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();

        copy.CopyFrom(source);
        Assert.All(typeof(ColorPaletteScriptableObject).GetFields(), f => Assert.Equal(f.GetValue(source), f.GetValue(copy)));

        // Reset is non-public, so it is reached through reflection with instance and non-public
        // binding flags.
        typeof(ColorPaletteScriptableObject).GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(copy, null);
        Assert.All(typeof(ColorPaletteScriptableObject).GetFields(), f => Assert.Equal(f.GetValue(defaults), f.GetValue(copy)));
    }

    /// <summary>
    /// One scene checks width fitting, several MatchMainCamera modes, attaching to the main camera
    /// and a custom projection matrix.
    /// </summary>
    [Fact]
    public void CamerasFitTheMinimumWidthFollowTheMainCameraAndKeepTheirMatrix()
    {
        var scene = LevelScene.Load(Board, s =>
        {
            AddPostProcessing(s, Palette(Color.green, Color.white));
            var fit = s.Camera.gameObject.AddComponent<SetMinimumCameraSize>();
            fit.cam = s.Camera;
            fit.minimumWidth = 8f;
            fit.minimumHeight = 2f;
            // The enum names which transform the fitter moves for perspective cameras; here it is
            // the camera's own transform.
            fit.perspectiveCameraPerspectiveCameraTransformToUpdate = SetMinimumCameraSize.PerspectiveCameraTransformToUpdate.CameraTransform;
        });
        Host.RunFor(0.1f);
        // orthographicSize times aspect is half the visible width in world units, and it must
        // equal the minimum width of 8 to three decimals.
        Assert.Equal(8f, scene.Camera.orthographicSize * scene.Camera.aspect, 3);

        // The reflection camera keeps its own texture and depth, so both are set before activation
        // and checked after matching.
        var reflection = Inactive<Camera>("Reflection Camera");
        var texture = new RenderTexture(128, 128, 0);
        reflection.targetTexture = texture;
        reflection.depth = -5f;
        Live(reflection.gameObject.AddComponent<MatchMainCamera>(), m =>
        {
            m.matchCamera = MatchMainCamera.WhenToMatchCamera.OnLateUpdate;
            m.planarReflection = true;
            m.planarReflectionYOffset = 1f;
            m.overrideCameraBackgroundColor = true;
            m.colorChannelToUse = PostProcessing.ColorChannel.Background;
            // ignoreMainCameraDepth keeps the -5 depth set above instead of copying the main
            // camera's depth.
            m.ignoreMainCameraDepth = true;
        });
        var awake = Inactive<Camera>("Awake Camera");
        Live(awake.gameObject.AddComponent<MatchMainCamera>(), m => m.matchCamera = MatchMainCamera.WhenToMatchCamera.OnAwake);
        // Checked right after activation with no step, so the OnAwake mode must have matched
        // during Awake.
        Assert.Equal((scene.Camera.orthographicSize, scene.Camera.transform.position), (awake.orthographicSize, awake.transform.position));
        // The local position set before activation must survive parenting to the main camera
        // because keepTransformOffset is true.
        var hud = Inactive<AttachToMainCamera>("Hud");
        hud.transform.localPosition = new Vector3(1f, 2f, 3f);
        Live(hud, h => h.keepTransformOffset = true);
        var custom = Make<Camera>("Custom Camera");
        var modifier = custom.gameObject.AddComponent<CameraMatrixModifier>();
        modifier.cameraMatrix = Matrix4x4.Scale(new Vector3(2f, 2f, 2f));
        Host.Step();

        Transform main = scene.Camera.transform;
        // Vector3.Reflect across the up normal negates y, so a main camera at (x, y, z) with
        // offset 1 puts the reflection at (x, -(y+1), z).
        Assert.Equal(Vector3.Reflect(main.position + Vector3.up, Vector3.up), reflection.transform.position);
        Assert.Equal(Vector3.Reflect(main.forward, Vector3.up), reflection.transform.forward);
        Assert.Equal(scene.Camera.orthographicSize, reflection.orthographicSize);
        AssertColor(Color.green, reflection.backgroundColor);
        Assert.Equal(-5f, reflection.depth);
        Assert.Same(texture, reflection.targetTexture);
        Assert.Same(main, hud.transform.parent);
        Assert.Equal(new Vector3(1f, 2f, 3f), hud.transform.localPosition);
        Assert.Equal(Matrix4x4.Scale(new Vector3(2f, 2f, 2f)), custom.projectionMatrix);

        modifier.ResetCameraMatrix();
        Host.Step();
        // After the reset the projection is back to the perspective matrix from the camera's
        // defaults: 60 degree field of view, near 0.3, far 1000.
        Assert.Equal(Matrix4x4.Perspective(60f, custom.aspect, 0.3f, 1000f), custom.projectionMatrix);
    }

    /// <summary>
    /// The offset from the entry whose aspect is nearest the camera's wins: row one expects the 1.8
    /// entry (5) over 1.0, row two the 1.75 entry (1) over 1.85, which holds only if the camera
    /// aspect lies between 1.4 and 1.8.
    /// </summary>
    [Theory]
    [InlineData(1.0f, 1.8f, 5f)]
    [InlineData(1.75f, 1.85f, 1f)]
    public void PerspectiveCameraTakesTheOffsetOfTheNearestAspect(float firstAspect, float secondAspect, float expectedY)
    {
        // The assertion reads the rig, so the chosen offset is expected on the fitted camera's
        // parent, added to its starting y of 10.
        var rig = new GameObject("Rig").transform;
        rig.localPosition = new Vector3(0f, 10f, 0f);
        var fit = Inactive<SetMinimumCameraSize>("Fit", rig);
        fit.cam = fit.gameObject.AddComponent<Camera>();
        fit.aspectRatioOffsets.Add(new SetMinimumCameraSize.AspectRatioOffset { aspectRatio = firstAspect, offset = new Vector3(0f, 1f, 0f) });
        fit.aspectRatioOffsets.Add(new SetMinimumCameraSize.AspectRatioOffset { aspectRatio = secondAspect, offset = new Vector3(0f, 5f, 0f) });
        Live(fit);
        Host.RunFor(0.1f);

        Assert.Equal(new Vector3(0f, 10f + expectedY, 0f), rig.localPosition);
    }

    [Fact]
    public void CameraTurnsTowardTheCharacters()
    {
        var scene = LevelScene.Load(Board);
        // The character manager is activated first so the look-at component finds the characters
        // when it starts.
        Live(Inactive<PlayerCharacterManager>("Characters"));
        Live(Inactive<CameraLookAtCharacter>("Look At"), l =>
        {
            l.continuousLookAtCharacters = true;
            l.continuousLookAtCharactersLerpSpeed = 0.1f;
            l.charactersToLookAt.Add(AttachToTile.CharacterToAttachTo.PlayerCharacter);
            l.charactersToLookAt.Add(AttachToTile.CharacterToAttachTo.PlayerReflection);
        });
        // Four seconds lets the 0.1 lerp settle close enough for the 0.05 tolerance below.
        Host.RunFor(4f);

        Vector3 player = PlayerCharacterManager.Instance.playerCharacter.runtimeTileReference.tileTransform.position;
        Ray centre = scene.Camera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
        // The plane through the origin with an up normal is the floor at y = 0, and Raycast
        // returns the distance along the centre ray to it.
        new Plane(Vector3.up, Vector3.zero).Raycast(centre, out float distance);
        // The point where the screen centre meets the floor must be within 0.05 of the player
        // tile.
        Assert.True((centre.GetPoint(distance) - player).magnitude < 0.05f, $"{centre.GetPoint(distance)} vs {player}");
    }

    [Fact]
    public void ZoomMovesEveryCameraTowardTheTargetAndMirrorsTheReflectionCamera()
    {
        // Layer 9 is given a name before the reflection camera is put on it.
        LayerMask.DefineLayer(9, "Reflection Only");
        var scene = LevelScene.Load(Board);
        var reflection = Make<Camera>("Reflection Camera");
        reflection.gameObject.layer = 9;
        // Camera.CopyFrom also copies the other camera's transform and layer, so the layer is set
        // back to 9 afterwards.
        reflection.CopyFrom(scene.Camera);
        reflection.gameObject.layer = 9;
        var target = new Vector3(1.5f, 0f, 4.5f);
        float startSize = scene.Camera.orthographicSize;
        Vector3 start = scene.Camera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
        Vector3 viewport = scene.Camera.WorldToViewportPoint(target);
        // Expected main position: halfway from the world point at screen centre to the world point
        // under the target's viewport position on the near plane.
        Vector3 expectedMain = Vector3.Lerp(start, scene.Camera.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, 0f)), 0.5f);
        // The mirror uses the same viewport point with y flipped to 1 - y, seen through the
        // reflection camera.
        Vector3 expectedMirror = Vector3.Lerp(start, reflection.ViewportToWorldPoint(new Vector3(viewport.x, 1f - viewport.y, 0f)), 0.5f);
        Live(Inactive<ZoomManager>("Zoom"), z => { z.targetType = ZoomManager.TargetType.WorldCoords; z.worldPosition = target; z.maxZoomValue = 2f; z.zoomAmount = 0.5f; });

        // Waits up to 120 frames for the first change in size; the checks below run on that frame,
        // so the zoom must land fully in a single change.
        Assert.True(Host.RunUntil(() => scene.Camera.orthographicSize != startSize, 120));

        Assert.Equal(startSize * 0.75f, scene.Camera.orthographicSize, 4);
        Assert.Equal(startSize * 0.75f, reflection.orthographicSize, 4);
        Assert.Equal(expectedMain, scene.Camera.transform.position);
        Assert.Equal(expectedMirror, reflection.transform.position);
    }

    [Fact]
    public void ScreenShakeMovesTheCameraAndReturnsItToItsStart()
    {
        var shake = Make<ScreenShakeHandler>();
        shake.transform.position = new Vector3(1f, 2f, 3f);
        shake.duration = 0.1f;
        shake.amplitude = 0.5f;
        // A flat curve of 1 keeps the amplitude at 0.5 for the whole 0.1 s shake.
        shake.amplitudeCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        Host.Step();

        // One step later the camera must have moved away from its start.
        shake.DoScreenShake();
        Host.Step();
        Assert.NotEqual(new Vector3(1f, 2f, 3f), shake.transform.position);
        // 0.2 s is past the 0.1 s duration, so the shake must have ended and put the camera back.
        Host.RunFor(0.2f);
        Assert.Equal(new Vector3(1f, 2f, 3f), shake.transform.position);
        // Shaking from a new position returns to that new position, so the start is taken at each
        // call, not once.
        shake.transform.position = new Vector3(1f, 2f, 4f);
        shake.DoScreenShake();
        Host.RunFor(0.2f);
        Assert.Equal(new Vector3(1f, 2f, 4f), shake.transform.position);
        shake.transform.position = new Vector3(1f, 2f, 3f);

        // The position is reset to (1,2,3) first, so that becomes the continuous shake's start.
        shake.StartContinuousScreenShake();
        Host.Run(2);
        // After two frames the offset must be non-zero and no more than 0.87.
        Assert.True((shake.transform.position - new Vector3(1f, 2f, 3f)).magnitude is > 0f and <= 0.87f);
        // A one-off shake during the continuous one must not change where stopping returns the
        // camera.
        shake.DoScreenShake();
        Host.RunFor(0.2f);
        shake.StopContinuousScreenShake();
        Host.Step();
        Assert.Equal(new Vector3(1f, 2f, 3f), shake.transform.position);
    }
}

/// <summary>Records where its camera was at each pre-render, for the panel camera test.</summary>
public class VisualRenderRecorder : MonoBehaviour
{
    /// <summary>
    /// Filled by OnPreRender, which Unity calls on components of a camera's object just before that
    /// camera renders; the panel test reads the last entry.
    /// </summary>
    public readonly List<Vector3> positions = new List<Vector3>();
    private void OnPreRender() => positions.Add(transform.localPosition);
}

/// <summary>Panel cameras, board textures and meshes for the shaders, ground compression, small behaviours, gizmos.</summary>
public class VisualBoardTests : EngineTest
{
    /// <summary>
    /// One scene covers the tilemap, grid, obstacle mesh, shadow globals and distance-field inputs,
    /// then drags with the obstacle creator disabled and destroyed.
    /// </summary>
    [Fact]
    public void BoardDataReachesTheShadersTexturesAndFloorMesh()
    {
        // The prefab is changed inside the load callback so the level's immovable tile is built
        // from the hollow, Other-type version.
        var scene = LevelScene.Load(Board, s =>
        {
            var hollow = (ImmovableTile)s.Prefabs["Immovable"];
            hollow.tileType = ImmovableTile.TileType.Other;
            hollow.isHollow = true;
        });
        // Turned immovable after load so the tilemap texture has a cell set by state as well as
        // one from the prefab.
        scene.TileAt(1, 4).tileState = Tile.TileState.Immovable;
        var visuals = Inactive<MeshFilter>("Board Visuals");
        var grid = visuals.gameObject.AddComponent<GridVisualiser>();
        grid.blitShader = Shader.Find("Hidden/GridBlit");
        var obstacles = visuals.gameObject.AddComponent<ObstacleMeshCreator>();
        obstacles.computeShader = new ComputeShader("ObstacleVis");
        obstacles.obstacleMeshHeight = 0.3f;
        // The grid visualiser and obstacle creator share one inactive object and start together
        // with their shaders already set.
        Live(visuals);
        var raised = Live(Inactive<MatchHeightToObstacleMesh>("Wire"));
        var shadows = Inactive<GenerateShadowTexture>("Shadow Camera");
        var shadowCamera = shadows.gameObject.AddComponent<Camera>();
        shadowCamera.targetTexture = new RenderTexture(64, 64, 0);
        var blur = new Material(Shader.Find("Hidden/Blur"));
        Live(shadows, g => { g.camera = shadowCamera; g.blurBlit = blur; g.shadowBlurQuality = GenerateShadowTexture.ShadowBlurQuality.Medium; g.shadowIntensity = 0.4f; });
        Host.RunFor(0.3f);

        // Board has six rows of six values, so the grid global counts 6 tiles per axis.
        Assert.Equal(6, Shader.GetGlobalInt("GridVisualisationTilesPerAxisCount"));
        Assert.Equal(1024, Assert.IsType<RenderTexture>(Shader.GetGlobalTexture("GridVisualisationTexture")).width);
        // The wire is raised to the 0.3 obstacle mesh height set on the creator.
        Assert.Equal(0.3f, raised.transform.position.y);
        Assert.Equal(1, Shader.GetGlobalInt("UseShadows"));
        Assert.Same(shadowCamera.targetTexture, Shader.GetGlobalTexture("ShadowTexture"));
        // The shadow camera's size is 3, half the six tiles per axis.
        Assert.Equal(3f, shadowCamera.orthographicSize);
        Assert.Equal(0.4f, Shader.GetGlobalFloat("ShadowIntensity"));
        // Medium quality sets 30 samples and blur size 0.012 on the blur material, and a blit with
        // that material must use pass 1.
        Assert.Equal((30f, 0.012f), (blur.GetFloat("_Samples"), blur.GetFloat("_BlurSize")));
        Assert.Contains(Graphics.calls, c => c.material == blur && c.pass == 1);

        var tilemap = Assert.IsType<Texture2D>(Shader.GetGlobalTexture("TilemapData"));
        // The tile made immovable reads r=1, g=0, while the cell at (4,2) reads r=0, g=1.
        Assert.Equal((1f, 0f), (tilemap.GetPixel(1, 4).r, tilemap.GetPixel(1, 4).g));
        Assert.Equal((0f, 1f), (tilemap.GetPixel(4, 2).r, tilemap.GetPixel(4, 2).g));
        // The lookup by world position must give the same pixel as reading the texture at the
        // tile's grid cell.
        Assert.Equal(tilemap.GetPixel(1, 4), obstacles.GetTilemapDataAtWorldCoords(scene.TileAt(1, 4).tileTransform.position));
        Mesh combined = visuals.sharedMesh;
        Assert.Equal(2, combined.subMeshCount);
        Assert.Equal(35 * 4, combined.vertices.Count(v => v != Vector3.zero) + 1);
        Assert.Equal(3, combined.vertices.Count(v => v == new Vector3(5f, 0f, 2f)));

        // Press holds a drag of row 1 right by 4 without releasing, so tile (1,1) is on the path
        // while the checks run.
        scene.Press(1, 1, Vector2.right, 4);
        Tile onPath = scene.TileAt(1, 1);
        Assert.True(onPath.isOnPath);
        // The source of the last distance-field blit is the tile position texture; a tile on the
        // path reads alpha -1 in its cell.
        Texture2D positions = (Texture2D)Graphics.calls.Last(c => c.material != null && c.material.name == "distance field generation material").source;
        Vector3 at = onPath.tileTransform.position;
        Assert.Equal(-1f, positions.GetPixel(Mathf.FloorToInt(at.x), Mathf.FloorToInt(at.z)).a);
        Assert.True(scene.Release());

        // The same texture object is read again after release, so it is expected to be updated in
        // place: r and b hold the moved tile's x and z, alpha 1.
        Tile moved = scene.TileAt(2, 1);
        Color texel = positions.GetPixel(2, 1);
        Assert.Equal((moved.tileTransform.position.x, moved.tileTransform.position.z, 1f), (texel.r, texel.b, texel.a));

        // Settles that change the tilemap reach a disabled creator but no longer a destroyed one.
        obstacles.enabled = false;
        scene.TileAt(2, 4).tileState = Tile.TileState.Immovable;
        Assert.True(scene.Drag(1, 1, Vector2.left, 4));
        // After the component is destroyed, a further tilemap change and drag must still log no
        // errors.
        Object.Destroy(obstacles);
        scene.TileAt(3, 4).tileState = Tile.TileState.Immovable;
        Assert.True(scene.Drag(1, 1, Vector2.right, 4));
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Two legacy floor visualisers and the legacy jump-flood visualiser run together, and one
    /// frame is counted.
    /// </summary>
    [Fact]
    public void OldGridVisualisersFloodTheWholeFieldAndASecondFloorStaysIdle()
    {
        LevelScene.Load(Board);
        Make<GridVisualiser_JFA_OLD>().jfaShader = Shader.Find("Hidden/JFA");
        RendererWithMaterial("Floor", "Floor").gameObject.AddComponent<GridVisualiser_OLD>();
        RendererWithMaterial("Second Floor", "Floor").gameObject.AddComponent<GridVisualiser_OLD>();
        Host.RunFor(0.2f);
        // Clearing the recorded blits after 0.2 s leaves only the next frame's calls to count.
        Graphics.calls.Clear();
        Host.Step();

        // The default twelve steps jump 2048, 1024, ... 1 texels across the 1024-texel field.
        Assert.Equal(12, Graphics.calls.Count(c => c.pass == 1));
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Snow compression, the compression camera and the tile print each publish textures, globals
    /// or material values checked after 40 frames of movement.
    /// </summary>
    [Fact]
    public void GroundCompressionSetsItsSplatMapGlobalsAndMaterialValues()
    {
        LevelScene.Load(Board);
        var foot = new GameObject("Foot").transform;
        foot.position = new Vector3(2f, 1f, 2f);
        var snow = Inactive<CompressSnow>("Snow");
        snow.gameObject.AddComponent<MeshFilter>();
        var ground = snow.gameObject.AddComponent<MeshRenderer>();
        ground.sharedMaterial = new Material(Shader.Find("Snow"));
        // The box spans 0 to 6 on x and z, centred at (3,0,3), matching the 6x6 board.
        var box = snow.gameObject.AddComponent<BoxCollider>();
        box.center = new Vector3(3f, 0f, 3f);
        box.size = new Vector3(6f, 0.1f, 6f);
        // One compressing transform, the foot, with brush size 8 and strength 0.7; the assertions
        // look for those values on a blit into the splat map.
        Live(snow, c => { c.drawShader = Shader.Find("Draw"); c.addSnowShader = Shader.Find("AddSnow"); c.snowFall = 10f; c.transformsToCompressSnow.Add(new CompressSnow.SnowCompressionTransform { transform = foot, brushSize = 8f, brushStrength = 0.7f }); });
        var compression = Inactive<DrawToCompressionTexture>("Compression Camera");
        var compressionCamera = compression.gameObject.AddComponent<Camera>();
        compressionCamera.targetTexture = new RenderTexture(64, 64, 0);
        Live(compression, d => { d.shader = Shader.Find("Fade"); d.fadeSpeed = 0.7f; });
        var trail = RendererWithMaterial("Trail", "Trail");
        var tile = Live(Inactive<DrawTileToCompressionTexture>("Tile Print"), d => { d.compressionRenderer = trail; d.compressionStrength = 0.5f; });
        // The foot and the tile print both move 0.01 per frame, 0.4 in total, so their positions
        // change from frame to frame.
        for (int i = 0; i < 40; i++)
        {
            foot.position += Vector3.right * 0.01f;
            tile.transform.position += Vector3.right * 0.01f;
            Host.Step();
        }

        Material snowMaterial = ground.sharedMaterial;
        var splat = Assert.IsType<RenderTexture>(snowMaterial.GetTexture("_SplatMap"));
        Assert.Equal((1024, "Splatmap"), (splat.width, splat.name));
        Assert.Equal((0.25f, -5f), (snowMaterial.GetFloat("_Height"), snowMaterial.GetFloat("_HeightOffset")));
        Assert.Contains(Graphics.calls, c => c.destination == splat && c.material != null && c.material.GetFloat("_Size") == 8f && c.material.GetFloat("_Strength") == 0.7f);
        // A second blit into the splat map carries a strength of 1/600.
        Assert.Contains(Graphics.calls, c => c.destination == splat && c.material != null && Mathf.Abs(c.material.GetFloat("_Strength") - 1f / 600f) < 1e-5f);

        Assert.Equal(1, Shader.GetGlobalInt("UseCompressionTexture"));
        Assert.Same(compressionCamera.targetTexture, Shader.GetGlobalTexture("CompressionTexture"));
        Assert.Equal(3f, compressionCamera.orthographicSize);
        // The last blit into the compression camera's texture uses the fade material with speed
        // 0.7 and the initialise flag set to 1.
        Material fade = Graphics.calls.Last(c => c.destination == compressionCamera.targetTexture).material;
        Assert.Equal((0.7f, 1f), (fade.GetFloat("_FadeSpeed"), fade.GetFloat("_InitializeTexture")));

        // The trail material's direction and scale are checked after the tile print has moved
        // right.
        Assert.Equal(new Vector4(1f, 0.5f, 0f, 0f), trail.sharedMaterial.GetVector("_Direction"));
        Assert.Equal(Mathf.Sqrt(3f), trail.sharedMaterial.GetFloat("_Scale"), 5);
        // Checked without a step: disabling the compression camera must clear the global straight
        // away.
        compression.enabled = false;
        Assert.Equal(0, Shader.GetGlobalInt("UseCompressionTexture"));
    }

    /// <summary>
    /// One step is used to check several small components at once, then a few follow-up frames
    /// check destruction, reactivation and animation setup.
    /// </summary>
    [Fact]
    public void SmallBehavioursActOnTheirFrames()
    {
        var scene = LevelScene.Load(Board);
        // Made at the origin, the same object is later the rope's start point.
        var face = Make<FaceMainCamera>();
        var look = Make<LookAtTarget>();
        look.target = new GameObject("Target").transform;
        look.target.position = new Vector3(3f, 0f, 0f);
        // The frozen child starts at local (1,1,1) and scale 2; after one step it must be at local
        // zero, unit scale and world identity rotation.
        var frozen = Inactive<FreezeTransform>("Frozen", look.transform);
        frozen.transform.localPosition = Vector3.one;
        frozen.transform.localScale = Vector3.one * 2f;
        Live(frozen);
        var follower = Make<MatchTransform>();
        // Despite a 0.001 lerp speed the follower is exactly on the target after one step, so
        // MatchThisTransform is expected to place it at once.
        follower.lerpSpeed = 0.001f;
        follower.MatchThisTransform(look.target);
        Tile tile = scene.TileAt(1, 1);
        var hidden = new GameObject("Glow");
        // While the tile is teleporting the listed object is deactivated; clearing the flag later
        // brings it back.
        tile.gameObject.AddComponent<DisableObjectsWhenScaling>().objectsToDisable.Add(hidden);
        var rope = Inactive<LineRenderer>("Rope");
        // Three points from the origin to (3,0,0): the middle point is (1.5,0,0) after one step
        // even with a 0.001 lerp multiplier.
        Live(rope.gameObject.AddComponent<LazyLineRendererRope>(), r => { r.points = 3; r.from = face.transform; r.to = look.target; r.lerpSpeedMultiplier = new AnimationCurve(new Keyframe(0f, 0.001f), new Keyframe(1f, 0.001f)); });
        var light = Inactive<Light>("Lamp");
        light.intensity = 2f;
        light.range = 5f;
        // With a scale of 2, intensity 2 becomes 4 and range 5 becomes 10.
        light.transform.localScale = Vector3.one * 2f;
        Live(light.gameObject.AddComponent<PointLightHelper>(), p => p.flickerType = PointLightHelper.FlickerType.None);
        var queue = RendererWithMaterial("Queued", "Queue");
        queue.gameObject.SetActive(false);
        Live(queue.gameObject.AddComponent<SetRenderQueue>(), q => q.newRenderQueue = 3100);
        tile.isTeleporting = true;
        Host.Step();

        Assert.True(face.transform.forward == new Vector3(0f, 0f, -1f) && look.transform.forward == Vector3.right, $"{face.transform.forward} {look.transform.forward}");
        Assert.True(frozen.transform.localPosition == Vector3.zero && frozen.transform.localScale == Vector3.one && frozen.transform.rotation == Quaternion.identity);
        Assert.Equal(new Vector3(3f, 0f, 0f), follower.transform.position);
        Assert.False(hidden.activeSelf);
        Assert.Equal(new Vector3(1.5f, 0f, 0f), rope.GetPosition(1));
        Assert.Equal((4f, 10f), (light.intensity, light.range));
        Assert.Equal(3100, queue.sharedMaterial.renderQueue);

        // This face-the-camera component updates each frame; after destroying its object and
        // stepping, a rotation set by hand must stay put.
        var turning = Live(Inactive<FaceMainCamera>("Turning"), f => f.updateRotationContinuously = true);
        Host.Step();
        Object.Destroy(turning.gameObject);
        Host.Step();
        turning.transform.rotation = Quaternion.identity;
        Host.Step();
        Assert.Equal(Quaternion.identity, turning.transform.rotation);
        tile.isTeleporting = false;
        Host.Step();
        Assert.True(hidden.activeSelf);

        // A 2-second clip shared by three Animation components.
        var idle = new AnimationClip { name = "Idle", length = 2f };
        var frame = Inactive<Animation>("Frame");
        frame.clip = idle;
        frame.gameObject.AddComponent<SetRandomAnimationFrame>();
        // Checked right after activation: speed 0 and a normalised time between 0 and 1 mean a
        // still pose at a random point in the clip.
        Live(frame);
        Assert.Equal(0f, frame["Idle"].speed);
        Assert.True(frame.IsPlaying("Idle") && frame["Idle"].normalizedTime is >= 0f and <= 1f);
        var backwards = Inactive<Animation>("Backwards");
        backwards.clip = idle;
        // With a negative speed range the clip starts at its end, time 2, so it can play
        // backwards.
        Live(backwards.gameObject.AddComponent<SetRandomAnimationSpeed>(), r => r.animationSpeedRange = new Vector2(-2f, -1f));
        Assert.True(backwards["Idle"].speed is >= -2f and <= -1f);
        Assert.Equal(2f, backwards["Idle"].time);
        var blink = Inactive<Animation>("Blink");
        blink.clip = idle;
        var interval = blink.gameObject.AddComponent<PlayAnimationAtRandomInterval>();
        // Equal bounds make the interval exactly 0.5 s: not playing at 0.4 s, playing by 0.6 s.
        interval.minimumInterval = interval.maximumInterval = 0.5f;
        var functions = blink.gameObject.AddComponent<AnimationFunctions>();
        Live(blink);
        Host.RunFor(0.4f);
        Assert.False(blink.isPlaying);
        Host.RunFor(0.2f);
        Assert.True(blink.isPlaying);
        var wave = new AnimationClip { name = "Wave", length = 3f };
        // A reversed clip is set to start at its length, 3, like the random-speed case.
        functions.SetAnimationClipToPlay(wave);
        functions.SetAnimationPlaySpeed(-1f);
        functions.PlayAnimation();
        Assert.True(blink.IsPlaying("Wave"));
        Assert.Equal((-1f, 3f), (blink["Wave"].speed, blink["Wave"].time));
        // Turning the object off and on again leaves nothing playing.
        blink.gameObject.SetActive(false);
        blink.gameObject.SetActive(true);
        Assert.False(blink.isPlaying);
    }

    /// <summary>
    /// Gizmos are drawn once through Host.DrawGizmos and matched by method, points, colour and
    /// matrix.
    /// </summary>
    [Fact]
    public void GizmosOfTilesAndHelpersAreRecorded()
    {
        var scene = LevelScene.Load(Board);
        Tile tile = scene.TileAt(2, 2);
        tile.drawDebugBounds = true;
        scene.Camera.gameObject.AddComponent<CameraSafeAreaGizmos>();
        var spleen = Inactive<Spleen>("Spleen");
        spleen.transform.position = new Vector3(1f, 0f, 1f);
        // A spawn timer of (-1,-1) is set before activation; a white line is drawn to this
        // object's position.
        Live(spleen, s => s.spawnTimer = new Vector2(-1f, -1f));
        // Earlier frames may have drawn gizmos, so the list is emptied before the one draw checked
        // here.
        Gizmos.drawn.Clear();

        Host.DrawGizmos();

        Assert.Contains(Gizmos.drawn, g => g.method == "DrawWireCube" && g.from == tile.transform.position && g.to == new Vector3(1f, 0f, 1f) && g.color == Color.white);
        // The safe-area cube is red and drawn with the camera's local-to-world matrix.
        Assert.Contains(Gizmos.drawn, g => g.method == "DrawWireCube" && g.color == Color.red && g.matrix == scene.Camera.transform.localToWorldMatrix);
        Assert.Contains(Gizmos.drawn, g => g.method == "DrawLine" && g.to == spleen.transform.position && g.color == Color.white);

        Gizmos.drawn.Clear();
        // A -90 degree arc with 32 segments is expected to make 9 gizmo calls.
        GizmoUtils.DrawCircleArc(Vector3.zero, Vector3.up, Vector3.forward, 1f, 32, -90f);
        Assert.Equal(9, Gizmos.drawn.Count);
        Gizmos.drawn.Clear();
        GizmoUtils.DrawCenteredAngle(Vector3.zero, Vector3.up, Vector3.forward, 2f, 90f, 0.5f);
        // Index checks compare drawn points: the point at index 2 doubled equals the one at index
        // 0, and index 10's end doubled equals index 1's start.
        Assert.True(Gizmos.drawn[2].from * 2f == Gizmos.drawn[0].from && Gizmos.drawn[10].to * 2f == Gizmos.drawn[1].from);
    }

    /// <summary>
    /// Each row gives finger count, age in seconds, x distance from the origin and whether the
    /// finger is lifted: a young still finger taps, one moved 5 drags, one moved 0.5 after a second
    /// is a long press, two fingers pinch, a lifted finger gives None.
    /// </summary>
    [Theory]
    [InlineData(1, 0.1f, 0f, false, LeanTouchTester.GestureType.Tap)]
    [InlineData(1, 1f, 5f, false, LeanTouchTester.GestureType.Drag)]
    [InlineData(1, 1f, 0.5f, false, LeanTouchTester.GestureType.LongPress)]
    [InlineData(2, 1f, 0f, false, LeanTouchTester.GestureType.Pinch)]
    [InlineData(1, 0.1f, 0f, true, LeanTouchTester.GestureType.None)]
    public void TouchGesturesAreClassified(int fingers, float age, float moved, bool lifted, LeanTouchTester.GestureType expected)
    {
        var tester = Make<LeanTouchTester>();
        // Starting at Drag makes the None row show the field is overwritten, not left as it was.
        tester.gestureType = LeanTouchTester.GestureType.Drag;
        var list = Enumerable.Range(0, fingers).Select(_ => new LeanFinger { Age = age, ScreenPosition = new Vector2(moved, 0f), Up = lifted }).ToList();

        // Every finger in the list has the same age, position and lift state.
        LeanTouch.RaiseGesture(list);

        Assert.Equal(expected, tester.gestureType);
    }

    /// <summary>
    /// Panel cameras render into textures the size of the screen, and a panel's screen position
    /// moves a linked camera only while it renders.
    /// </summary>
    [Fact]
    public void PanelCamerasRenderIntoScreenSizedTexturesOffsetByThePanelsScreenPosition()
    {
        var palette = Palette(Color.red, Color.white);
        var scene = LevelScene.Load(Board, s => AddPostProcessing(s, palette));
        int pre = 0, post = 0;
        // Counts every pre- and post-render callback; the counts must match and pass 10 in 0.3 s.
        CameraCallbacks.Instance.PreRender += () => pre++;
        CameraCallbacks.Instance.PostRender += () => post++;

        var panel = RendererWithMaterial("Panel", "Panel");
        Material shared = panel.sharedMaterial;
        var panelCamera = Inactive<Camera>("Panel Camera");
        // After activation the panel camera is disabled, and the panel gets its own material
        // instance holding the palette colours and the new texture.
        Live(panelCamera.gameObject.AddComponent<CreatePanelRenderTexture>(), p => p.panelRenderer = panel);
        var reflectionMaterial = new Material(Shader.Find("Reflection"));
        Live(Inactive<SetRenderTextureResolution>("Reflection Camera"), r => { r.gameObject.AddComponent<Camera>(); r.materialToUpdateRenderTextureOf = reflectionMaterial; });

        var linked = Inactive<Camera>("Linked Camera");
        linked.orthographic = true;
        linked.orthographicSize = 2f;
        // The linked camera is disabled, so it only renders when a panel component asks it to.
        linked.enabled = false;
        // Records the camera's local position at each pre-render, on the same object as the
        // camera.
        var recorder = linked.gameObject.AddComponent<VisualRenderRecorder>();
        Live(linked);
        var window = Inactive<MeshRenderer>("Window");
        window.transform.position = new Vector3(4.5f, 0f, 1.5f);
        Live(window.gameObject.AddComponent<RenderPanelCamera>(), r => r.linkedCamera = linked);
        Host.RunFor(0.3f);

        Assert.True(pre > 10 && post == pre);
        Assert.False(panelCamera.enabled);
        Material instance = panel.sharedMaterial;
        // The panel's sharedMaterial is replaced by a new instance, so the material made in
        // RendererWithMaterial is left unchanged.
        Assert.NotSame(shared, instance);
        Assert.Equal(Color.red, instance.GetColor("_BackgroundColor"));
        // The clear colour takes the palette's frame colour, white.
        Assert.Equal(Color.white, instance.GetColor("_CameraClearColor"));
        var texture = Assert.IsType<RenderTexture>(instance.GetTexture("_RenderTexture"));
        Assert.Same(panelCamera.targetTexture, texture);
        Assert.Equal((1920, 1080), (texture.width, texture.height));
        var reflectionTexture = Assert.IsType<RenderTexture>(reflectionMaterial.GetTexture("_RenderTex"));
        Assert.Equal(("Reflection Render Texture", 1920), (reflectionTexture.name, reflectionTexture.width));
        Assert.Equal(Color.red, reflectionMaterial.GetColor("_BackgroundColor"));

        // The window's viewport position is centred so the middle of the screen is (0,0).
        Vector3 viewport = scene.Camera.WorldToViewportPoint(window.transform.position) - new Vector3(0.5f, 0.5f, 0f);
        // During render the camera moves to minus the centred offset, x scaled by aspect, times 4,
        // with the linked camera's size at 2.
        Vector3 expected = -new Vector3(viewport.x * linked.aspect, viewport.y, 0f) * 4f;
        Assert.True(recorder.positions.Count > 10);
        Assert.Equal(expected, recorder.positions.Last());
        // Outside rendering the linked camera is back at local zero, so the offset applies only
        // around each render.
        Assert.Equal(Vector3.zero, linked.transform.localPosition);

        // With the window inactive, three frames add no renders.
        window.gameObject.SetActive(false);
        int renders = linked.renderCount;
        Host.Run(3);
        Assert.Equal(renders, linked.renderCount);
        window.gameObject.SetActive(true);
        Host.Step();
        window.gameObject.SetActive(false);
        // One active step then deactivation adds exactly one render.
        Assert.Equal(++renders, linked.renderCount);

        var canvas = Inactive<Canvas>("Canvas");
        // A screen-space-camera canvas with scale factor 2, used for a panel placed by
        // RectTransform.
        Live(canvas, c => { c.renderMode = RenderMode.ScreenSpaceCamera; c.worldCamera = scene.Camera; c.scaleFactor = 2f; });
        var rect = Inactive<RectTransform>("Rect Panel", canvas.transform);
        rect.anchoredPosition = new Vector2(100f, 50f);
        Live(rect.gameObject.AddComponent<RenderPanelCamera_RectTransform>(), r => r.linkedCamera = linked);
        Host.Step();
        Vector3 corner = scene.Camera.ScreenToViewportPoint(rect.ScreenSpaceRect(canvas).position);
        // The rect panel uses its lower-left corner in viewport space and a factor of 8 in place
        // of 4.
        Assert.Equal(-new Vector3(corner.x * linked.aspect, corner.y, 0f) * 8f, recorder.positions.Last());
        Assert.Equal(renders + 1, linked.renderCount);
        // Reactivating the rect panel causes one more render on the next step.
        rect.gameObject.SetActive(false);
        rect.gameObject.SetActive(true);
        Host.Step();
        Assert.Equal(renders + 2, linked.renderCount);
        // At x = 5000 the rect is off screen, and three frames add no renders.
        rect.anchoredPosition = new Vector2(5000f, 0f);
        Host.Run(3);
        Assert.Equal(renders + 2, linked.renderCount);
    }
}

/// <summary>Music and sound effects through the FMOD stand-in.</summary>
public class VisualSoundTests : EngineTest
{
    /// <summary>
    /// The FMOD result code is dropped, so a missing parameter reads as the default float.
    /// </summary>
    private static float Parameter(EventInstance instance, string name)
    {
        instance.getParameterByName(name, out float value);
        return value;
    }

    private static PLAYBACK_STATE State(EventInstance instance)
    {
        instance.getPlaybackState(out PLAYBACK_STATE state);
        return state;
    }

    /// <summary>
    /// The emitter gets its event path before activation, and BackgroundMusic sits on the same
    /// object, so both start together.
    /// </summary>
    private static BackgroundMusic Music()
    {
        var emitter = Inactive<StudioEventEmitter>("Music");
        emitter.Event = "event:/Music/Theme";
        emitter.gameObject.AddComponent<BackgroundMusic>();
        return Live(emitter).GetComponent<BackgroundMusic>();
    }

    /// <summary>
    /// Two registered scenes each create music; the music from scene A must survive into scene B as
    /// the only BackgroundMusic with one playing instance.
    /// </summary>
    [Fact]
    public void BackgroundMusicKeepsOnePlayingInstanceAcrossScenesAndStopsOnRequest()
    {
        // Scene A also animates the Intensity parameter, checked on the music instance below.
        UnityEngine.SceneManagement.SceneManager.Register("Assets/Scenes/A.unity", () =>
        {
            Music();
            Live(Inactive<AnimateFmodParameter>("Animated Parameter"), a => a.parameterName = "Intensity");
        });
        UnityEngine.SceneManagement.SceneManager.Register("Assets/Scenes/B.unity", () => Music());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Assets/Scenes/A.unity");
        BackgroundMusic first = BackgroundMusic.Instance;
        Host.RunFor(0.2f);
        // A value set after 0.2 s is pushed to the instance on the next step.
        Object.FindObjectOfType<AnimateFmodParameter>().parameterValue = 0.7f;
        Host.Step();
        EventInstance music = Assert.Single(RuntimeManager.InstancesOf("event:/Music/Theme"));
        Assert.Equal(0.7f, Parameter(music, "Intensity"));

        UnityEngine.SceneManagement.SceneManager.LoadScene("Assets/Scenes/B.unity");
        Host.Step();
        Assert.Same(first, BackgroundMusic.Instance);
        // Scene B's own BackgroundMusic must not remain, leaving a single object.
        Assert.Single(Object.FindObjectsOfType<BackgroundMusic>());
        Assert.Equal(PLAYBACK_STATE.PLAYING, State(Assert.Single(RuntimeManager.InstancesOf("event:/Music/Theme"))));
        first.SetSelectedParameterName("Area");
        first.SetParameter(2f);
        Assert.Equal(2f, Parameter(music, "Area"));

        first.StopBackgroundMusic();
        Host.Step();
        Assert.Equal(PLAYBACK_STATE.STOPPED, State(music));
        // After stopping, the Unity object is destroyed, so it compares equal to null, and the
        // static instance is cleared.
        Assert.True(first == null && BackgroundMusic.Instance == null);
    }

    /// <summary>
    /// Dragging row 1 plays the movement sound and the scroll sound of a tile on the path, while a
    /// tile off the path has a stopped instance.
    /// </summary>
    [Fact]
    public void DraggingARowPlaysTheMovementSoundAndScrollsTheTilesOnThePath()
    {
        var scene = LevelScene.Load(Board);
        Live(Inactive<PlayerInputAudio>("Input Audio"), a => a.tileMovementAudioEvent = "event:/SFX/Move");
        // The event path ends in the tile's y, giving Scroll1 for the tile on the dragged row and
        // Scroll4 for the one off it.
        foreach (var (x, y) in new[] { (2, 1), (2, 4) })
            Live(Inactive<TileScrollingAudioParameter>("Scroll Audio", scene.TileAt(x, y).transform), t => { t.scrollDeltaParameterEvent = $"event:/SFX/Scroll{y}"; t.whenToStartAudioEvent = TileScrollingAudioParameter.WhenToStartAudioEvent.OnDeltaChange; });
        Host.RunFor(0.2f);

        Assert.True(scene.Drag(1, 1, Vector2.right));

        // Only one movement instance exists, playing with a non-zero ScrollDelta after the drag.
        EventInstance move = Assert.Single(RuntimeManager.InstancesOf("event:/SFX/Move"));
        Assert.Equal(PLAYBACK_STATE.PLAYING, State(move));
        Assert.NotEqual(0f, Parameter(move, "ScrollDelta"));
        EventInstance onPath = Assert.Single(RuntimeManager.InstancesOf("event:/SFX/Scroll1"));
        Assert.Equal(PLAYBACK_STATE.PLAYING, State(onPath));
        Assert.NotEqual(0f, Parameter(onPath, "ScrollDelta"));
        EventInstance offPath = Assert.Single(RuntimeManager.InstancesOf("event:/SFX/Scroll4"));
        Assert.Equal(PLAYBACK_STATE.STOPPED, State(offPath));
        // The off-path instance reports ERR_EVENT_NOTFOUND for the parameter lookup.
        Assert.Equal(FMOD.RESULT.ERR_EVENT_NOTFOUND, offPath.getParameterByName("ScrollDelta", out _));

        // Destroying the on-path component must release its instance, so isValid is false after
        // the step.
        Object.Destroy(Object.FindObjectsOfType<TileScrollingAudioParameter>().First(t => t.scrollDeltaParameterEvent == "event:/SFX/Scroll1"));
        Host.Step();
        Assert.False(onPath.isValid());
    }

    /// <summary>
    /// Rows pair a start condition with the first (drag index, state) where the sound was heard:
    /// movement and momentum start on drag 0, idle only on drag 1 while moving.
    /// </summary>
    [Theory]
    [InlineData(TileScrollingAudioParameter.WhenToStartAudioEvent.OnMovement, 0, InteractionManager.InteractionState.moving)]
    [InlineData(TileScrollingAudioParameter.WhenToStartAudioEvent.OnMomentum, 0, InteractionManager.InteractionState.momentum)]
    [InlineData(TileScrollingAudioParameter.WhenToStartAudioEvent.OnIdle, 1, InteractionManager.InteractionState.moving)]
    public void TileSoundStartsInItsStateOnThePathAndStopsWhenTheTilesSettle(TileScrollingAudioParameter.WhenToStartAudioEvent start, int firstDrag, InteractionManager.InteractionState firstState)
    {
        var scene = LevelScene.Load(Board);
        // The sound is ended on idle, so it must be stopped after each Drag returns.
        Live(Inactive<TileScrollingAudioParameter>("Scroll Audio", scene.TileAt(2, 1).transform), t => { t.scrollDeltaParameterEvent = "event:/SFX/Scroll"; t.whenToStartAudioEvent = start; t.whenToEndAudioEvent = TileScrollingAudioParameter.WhenToEndAudioEvent.OnIdle; });
        Host.RunFor(0.2f);
        EventInstance sound = Assert.Single(RuntimeManager.InstancesOf("event:/SFX/Scroll"));
        // Filled from the scroll delta event whenever the sound is playing, tagged with the drag
        // index and movement state at that moment.
        var playing = new List<(int, InteractionManager.InteractionState)>();
        // Declared outside the loop so the handler's closure sees the current drag index.
        int drag = 0;
        ((GameStateManager)InteractionManager.Instance).OnScrollDeltaChanged += _ => { if (State(sound) == PLAYBACK_STATE.PLAYING) playing.Add((drag, InteractionManager.Instance.movementState)); };
        for (; drag < 2; drag++)
        {
            Assert.True(scene.Drag(1, 1, Vector2.right));
            // Drag returns after the tiles settle, so the sound must have stopped by then.
            Assert.Equal(PLAYBACK_STATE.STOPPED, State(sound));
        }
        Assert.Equal((firstDrag, firstState), playing[0]);
    }

    [Fact]
    public void MovementSoundRestartsAtMostOncePerResetTime()
    {
        // No level is loaded; the instance is created when the component starts.
        var audio = Live(Inactive<PlayerInputAudio>("Input Audio"), a => a.tileMovementAudioEvent = "event:/SFX/Move");
        EventInstance move = Assert.Single(RuntimeManager.InstancesOf("event:/SFX/Move"));
        Host.RunFor(0.3f);
        // First call after 0.3 s of playback.
        audio.DoTileMovementAudio();
        Host.Run(3);
        audio.DoTileMovementAudio();
        // Read after a second call three frames later; it must be 0.
        move.getTimelinePosition(out int restarted);
        Host.Run(3);
        audio.DoTileMovementAudio();
        // Read after a third call three more frames later; it must be at least 40, so this call
        // did not restart playback.
        move.getTimelinePosition(out int kept);

        Assert.Equal(0, restarted);
        Assert.True(kept >= 40);
        // After another 0.2 s a call restarts the sound, reading 0 again.
        Host.RunFor(0.2f);
        audio.DoTileMovementAudio();
        move.getTimelinePosition(out int restartedAgain);
        Assert.Equal(0, restartedAgain);
    }

    [Fact]
    public void SoundEffectsPlayOnCollisionsAnimationEdgesAndLevelComplete()
    {
        var hit = Make<CollisionSFX>();
        hit.audioEvent = "event:/SFX/Hit";
        hit.velocityMultiplier = 2f;
        hit.positionToUse = CollisionSFX.PositionToUse.CollisionImpactPosition;
        // Relative velocity (3,4,0) has magnitude 5; with multiplier 2 the Velocity parameter is
        // 10, while the recorded maximum keeps the raw 5.
        hit.gameObject.SendMessage("OnCollisionEnter", new Collision(null, new Vector3(3f, 4f, 0f), new ContactPoint(new Vector3(1f, 2f, 3f))));
        EventInstance impact = Assert.Single(RuntimeManager.InstancesOf("event:/SFX/Hit"));
        Assert.Equal((10f, 5f, PLAYBACK_STATE.PLAYING), (Parameter(impact, "Velocity"), hit.maximumRegisteredVelocity, State(impact)));
        impact.get3DAttributes(out var attributes);
        // With CollisionImpactPosition the 3D position is the contact point, (1,2,3).
        Assert.Equal(new Vector3(1f, 2f, 3f), new Vector3(attributes.position.x, attributes.position.y, attributes.position.z));

        var step = Make<FmodAnimationEvent>();
        step.audioEvent = "event:/SFX/Step";
        step.transform.position = new Vector3(0f, 1f, 0f);
        step.triggerAudioEvent = true;
        // The flag stays true for two frames, goes false for one, then true again; only two
        // one-shots are played, one per switch to true.
        Host.Run(2);
        step.triggerAudioEvent = false;
        Host.Step();
        step.triggerAudioEvent = true;
        Host.Step();
        Assert.Equal(new[] { ("event:/SFX/Step", (Vector3?)new Vector3(0f, 1f, 0f)), ("event:/SFX/Step", new Vector3(0f, 1f, 0f)) }, RuntimeManager.PlayedOneShots);

        // The first LevelCompleteSFX takes its emitter and becomes the instance.
        var complete = Inactive<StudioEventEmitter>("Level Complete");
        complete.gameObject.AddComponent<LevelCompleteSFX>();
        Live(complete);
        Assert.Same(complete, LevelCompleteSFX.Instance.eventEmitter);
        var duplicate = Inactive<StudioEventEmitter>("Duplicate");
        duplicate.gameObject.AddComponent<LevelCompleteSFX>();
        Live(duplicate);
        // A second one is left with no emitter, and exactly one error is logged.
        Assert.Null(duplicate.GetComponent<LevelCompleteSFX>().eventEmitter);
        Assert.Single(Host.Errors);
    }

    /// <summary>
    /// Rows give top-down mode, camera height and x, then the expected listener y and z; a camera
    /// looking straight down from 10 gives y 3, from 2 gives y 2, and the 45 degree camera at z -10
    /// gives (0,3,0).
    /// </summary>
    [Theory]
    [InlineData(false, 10f, 0f, 3f, 0f)]
    [InlineData(false, 2f, 0f, 2f, 0f)]
    [InlineData(true, 10f, 0f, 3f, 0f)]
    public void AudioListenerSitsWhereTheViewMeetsTheFloor(bool topDown, float height, float x, float expectedY, float expectedZ)
    {
        var listener = new GameObject("Listener").transform;
        var source = Inactive<SetAudioListenerPosition>("Camera");
        // Top-down cameras sit 10 back on z and pitch 45 degrees; the others look straight down at
        // 90.
        source.transform.SetPositionAndRotation(new Vector3(x, height, topDown ? -10f : 0f), Quaternion.Euler(topDown ? 45f : 90f, 0f, 0f));
        Live(source, s => { s.audioListenerTransform = listener; s.useTopDownAudioDirection = topDown; });
        Host.Step();

        Assert.True(listener.position == new Vector3(x, expectedY, expectedZ), listener.position.ToString());
        // In top-down mode the listener is also turned to a 90 degree pitch.
        if (topDown) Assert.Equal(90f, listener.eulerAngles.x, 3);
    }
}
