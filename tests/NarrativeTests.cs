/*
 * Engine-level xUnit tests for the narrative layer: timeline scenes scrubbed by scrolling, panel
 * layouts driven by a timeline track, signal reactions on rewind, localized title cards, palette
 * blending, video events, spleen sprites, UI helpers and the scrolling camera. Each class derives
 * from EngineTest and advances simulated time through Host (Step, Run, RunFor, RunUntil), so every
 * timing assertion depends on that simulated clock and not on wall-clock time. Objects are usually
 * made inactive with LevelScene.Inactive, given their fields, and only then activated, so the
 * components under test see their configuration when they start. Several tests end by asserting
 * Host.Errors is empty, so a logged error fails them even when every value matches.
 */
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using I2.Loc;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Xunit;

/// <summary>
/// Covers NarrativeScene, where a scroll value scrubs the PlayableDirector and drives two shader
/// percentages, a tile sound, an idle hint, an end button and the move to the next scene.
/// </summary>
public class NarrativeSceneTests : EngineTest
{
    /// <summary>
    /// Single throws unless exactly one tile-sound instance exists, so this doubles as a check that
    /// the scene creates one and only one.
    /// </summary>
    private static PLAYBACK_STATE TileSoundState()
    {
        RuntimeManager.InstancesOf(NarrativeScenes.TileSound).Single().getPlaybackState(out PLAYBACK_STATE state);
        return state;
    }

    [Fact]
    public void ScrollingScrubsTheTimelineShowsProgressAndEndsTheScene()
    {
        // The panel track comes back through the out parameter; it is discarded because nothing is
        // bound to it here.
        var scene = NarrativeScene.Load(NarrativeScenes.PanelTimeline(out _));
        // Right after loading, the director sits at 5% of a 15-second timeline, 0.75 s, not at
        // zero.
        Assert.Equal(15d * 0.05d, scene.Director.time, 4);

        scene.Scroll(0.5f);
        // Scroll maps linearly onto the timeline: 0.5 × 15 s = 7.5 s.
        Assert.Equal(7.5d, scene.Director.time, 3);
        // At half scroll the second percentage reads 0.505, and the first is asserted as that
        // value divided by the given constant and halved, about 0.327.
        Assert.Equal(0.505f, scene.Percentage("_Percentage2"), 3);
        Assert.Equal(0.505f / 0.7723824f * 0.5f, scene.Percentage("_Percentage1"), 3);
        // The end button stays hidden until the scroll reaches its end.
        Assert.False(scene.EndButton.gameObject.activeSelf);
        // Moving the scroll starts the tile sound playing.
        Assert.Equal(PLAYBACK_STATE.PLAYING, TileSoundState());

        scene.Scroll(1f);
        // At full scroll the end button appears and the first percentage reaches exactly 1.
        Assert.True(scene.EndButton.gameObject.activeSelf);
        Assert.Equal(1f, scene.Percentage("_Percentage1"), 3);

        // Returning to the start does not show the hint at once; it starts within 3.2 s of idle
        // time.
        scene.Scroll(0f);
        Assert.False(scene.Hint.isPlaying);
        Host.RunFor(3.2f);
        Assert.True(scene.Hint.isPlaying);

        scene.Tap();
        // A tap emits exactly one hint particle.
        Assert.Equal(1, scene.Hint.particleCount);

        scene.Scroll(1f);
        // Clicking the end button starts the transition: half a second in, the pinhole size is
        // below 0.99 while the narrative scene is still the active one.
        scene.EndButton.onClick.Invoke();
        Host.RunFor(0.5f);
        Assert.InRange(scene.Transition.PinholeSize, 0f, 0.99f);
        Assert.Equal(NarrativeScene.ScenePath, SceneManager.GetActiveScene().path);
        // The next scene must become active within the RunUntil limit of 600, and its root object
        // must exist.
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().path == NarrativeScenes.NextScenePath, 600));
        Assert.NotNull(GameObject.Find("Next Scene"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void IdleHintWaitsThreeSecondsThenNineAndOnlyInTheFirstThird()
    {
        // The idle wait must be measured from the scene, not from game start, so these earlier
        // seconds must not trigger the hint.
        Host.RunFor(4f); // the game has run longer than the hint's wait before the scene starts
        var scene = NarrativeScene.Load(NarrativeScenes.PanelTimeline(out _));
        // One second after load the hint is still off.
        Host.RunFor(1f);
        Assert.False(scene.Hint.isPlaying);
        // 0.4 lies outside the first third of the scroll, so even four idle seconds there show no
        // hint.
        scene.Scroll(0.4f);
        Host.RunFor(4f);
        Assert.False(scene.Hint.isPlaying);

        // At 0.2, inside the first third, the first wait is three seconds: off at 2.8 s, on by 3.2
        // s.
        scene.Scroll(0.2f);
        Host.RunFor(2.8f);
        Assert.False(scene.Hint.isPlaying);
        Host.RunFor(0.4f);
        Assert.True(scene.Hint.isPlaying);

        // Scrolling stops the hint at once and restarts the wait, which is now nine seconds: off
        // at 8.5 s, on by 9.2 s.
        scene.Scroll(0.1f);
        Assert.False(scene.Hint.isPlaying);
        Host.RunFor(8.5f);
        Assert.False(scene.Hint.isPlaying);
        Host.RunFor(0.7f);
        Assert.True(scene.Hint.isPlaying);
    }

    [Fact]
    public void TileSoundRestartsOnlyWhenTheTenthChanges()
    {
        var scene = NarrativeScene.Load(NarrativeScenes.PanelTimeline(out _));
        EventInstance sound() => RuntimeManager.InstancesOf(NarrativeScenes.TileSound).Single();
        // Before any scroll the single instance exists but is stopped.
        Assert.Equal(PLAYBACK_STATE.STOPPED, TileSoundState());

        // Scroll 0.5 starts the sound, and half a second of play puts its timeline position near
        // 500 ms.
        scene.Scroll(0.5f);
        Host.RunFor(0.5f);
        // 0.5 and 0.52 share the tenth 5, so the sound is not restarted and keeps its position.
        scene.Scroll(0.52f);
        sound().getTimelinePosition(out int sameTenth);
        // 0.7 is a new tenth, so the sound restarts and its FMOD timeline position, in
        // milliseconds, drops back near zero.
        scene.Scroll(0.7f);
        sound().getTimelinePosition(out int nextTenth);

        Assert.InRange(sameTenth, 400, 700);
        Assert.InRange(nextTenth, 0, 20);
    }

    /// <summary>
    /// Once the end button has been clicked, scroll input must no longer move the director.
    /// </summary>
    [Fact]
    public void AfterLoadNextSceneScrollingNoLongerMovesTheTimeline()
    {
        var scene = NarrativeScene.Load(NarrativeScenes.PanelTimeline(out _));
        scene.Scroll(1f);
        double end = scene.Director.time;
        scene.EndButton.onClick.Invoke();
        scene.Scroll(0.2f);
        Assert.Equal(end, scene.Director.time, 4);
    }
}

/// <summary>
/// Covers the panel control track and PanelParameters, which eases a panel frame, its sprite size
/// and its text alpha toward the targets of the current state.
/// </summary>
public class NarrativePanelTests : EngineTest
{
    [Fact]
    public void PanelTrackSetsTheLayoutAndThePanelEasesToIt()
    {
        PanelParameters panel = null;
        NarrativePanelControllerTrack track = null;
        // The setup callback builds a panel with a frame child and a text box, gives it middle and
        // end targets, and binds it to the track before the scene runs.
        var scene = NarrativeScene.Load(NarrativeScenes.PanelTimeline(out track), (s, roots) =>
        {
            GameObject go = LevelScene.Inactive("Panel");
            go.AddComponent<SpriteRenderer>();
            panel = go.AddComponent<PanelParameters>();
            panel.panel = LevelScene.Inactive("Frame", go.transform).transform;
            panel.panel.gameObject.SetActive(true);
            panel.textBox = NarrativeScenes.Rect<TextMeshProUGUI>("Text", go.transform, new Vector2(100, 50));
            panel.middlePosition = new Vector3(2f, 1f, 0f);
            panel.middleRotation = new Vector3(0f, 0f, 30f);
            panel.middleScale = new Vector3(2f, 2f, 1f);
            panel.middleSpriteSize = new Vector2(6f, 4f);
            panel.endPosition = new Vector3(-3f, 0f, 0f);
            roots.Add(go);
            // Binding the track to this PanelParameters is what lets the track's clips set its
            // state.
            s.Director.SetGenericBinding(track, panel);
        });
        // The track holds three clips named Start, Middle and End in that order, and the panel
        // begins in the start state.
        Assert.Equal(new[] { "Start", "Middle", "End" }, track.GetClips().Select(c => c.displayName));
        Assert.Equal(PanelParameters.PanelState.start, panel.panelState);
        // Text starts transparent so its fade-in can be seen once the middle state is reached.
        panel.textBox.alpha = 0f;

        // 7.5 s falls in the Middle clip, 12.5 s in the End clip and 2.5 s in the Start clip, so
        // scrubbing picks the state from the clip under the playhead.
        scene.ScrollToTime(7.5);
        Assert.Equal(PanelParameters.PanelState.middle, panel.panelState);
        // One second of easing brings the frame to every middle target: position, 30° around z,
        // scale and sprite size, with the text now opaque.
        Host.RunFor(1f);
        Assert.True(Vector3.Distance(new Vector3(2f, 1f, 0f), panel.panel.localPosition) < 0.01f);
        Assert.Equal(30f, panel.panel.localEulerAngles.z, 1);
        Assert.True(Vector3.Distance(new Vector3(2f, 2f, 1f), panel.panel.localScale) < 0.01f);
        Assert.True(Vector2.Distance(new Vector2(6f, 4f), panel.GetComponent<SpriteRenderer>().size) < 0.01f);
        Assert.True(panel.textBox.alpha > 0.99f);

        scene.ScrollToTime(12.5);
        Assert.Equal(PanelParameters.PanelState.end, panel.panelState);
        // In the end state the frame eases to endPosition and the text fades back out.
        Host.RunFor(1f);
        Assert.True(Vector3.Distance(new Vector3(-3f, 0f, 0f), panel.panel.localPosition) < 0.01f);
        Assert.True(panel.textBox.alpha < 0.01f);

        // Scrubbing back into the Start clip returns the state to start.
        scene.ScrollToTime(2.5);
        Assert.Equal(PanelParameters.PanelState.start, panel.panelState);
    }

    [Fact]
    public void TextFadesInOnlyOnceThePanelHasArrived()
    {
        var panel = Make<PanelParameters>();
        panel.panel = new GameObject("Frame").transform;
        panel.textBox = Make<TextMeshProUGUI>();
        panel.textBox.alpha = 0f;
        // The middle target is 20 units away, so the frame cannot arrive within a few frames.
        panel.middlePosition = new Vector3(20f, 0f, 0f);

        // The state is chosen by its name as a string.
        panel.SetPanelState("middle");
        // After three frames the text is still fully transparent because the frame is still
        // travelling; two more seconds let it arrive and the text fade in.
        Host.Run(3);
        Assert.Equal(0f, panel.textBox.alpha);
        Host.RunFor(2f);
        Assert.True(panel.textBox.alpha > 0.99f);

        // "Start" with a capital letter leaves the state at middle, unlike the lower-case "middle"
        // used above.
        panel.SetPanelState("Start");
        Assert.Equal(PanelParameters.PanelState.middle, panel.panelState);
    }
}

/// <summary>
/// Covers NarrativeSignalTrack reactions when the playhead is scrubbed backwards across signal
/// emitters.
/// </summary>
public class NarrativeSignalTests : EngineTest
{
    [Fact]
    public void RewindingAcrossAnEmitterNotifiesTheReceiver()
    {
        // A 16-second signal track built by hand: a OneShot clip over 0–8 s and a default clip
        // over 8–16 s.
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        var track = timeline.CreateTrack<NarrativeSignalTrack>("Signals");
        var oneShot = track.CreateDefaultClip();
        oneShot.duration = 8d;
        ((NarrativeSignalClip)oneShot.asset).template.whenToTriggerReaction = NarrativeSignalBehaviour.WhenToTriggerReaction.OneShot;
        var retro = track.CreateDefaultClip();
        retro.start = 8d;
        retro.duration = 8d;
        var heard = new List<string>();
        SignalReceiver receiver = null;

        var scene = NarrativeScene.Load(timeline, (s, roots) =>
        {
            GameObject go = LevelScene.Inactive("Receiver");
            receiver = go.AddComponent<SignalReceiver>();
            // Four emitters, A at 2 s and B at 5 s in the first clip, C at 10 s and D at 13 s in
            // the second; each reaction records its own name.
            foreach (var (name, time) in new[] { ("A", 2d), ("B", 5d), ("C", 10d), ("D", 13d) })
            {
                var signal = ScriptableObject.CreateInstance<SignalAsset>();
                signal.name = name;
                track.CreateMarker<SignalEmitter>(time).asset = signal;
                var reaction = new UnityEvent();
                reaction.AddListener(() => heard.Add(name));
                receiver.AddReaction(signal, reaction);
            }
            roots.Add(go);
            s.Director.SetGenericBinding(track, receiver);
        });
        // A freshly created default clip carries this display name.
        Assert.Equal("Trigger previous reaction retroactively", retro.displayName);

        // Scroll to the end first and then clear, so only reactions caused by rewinding are
        // counted.
        scene.Scroll(1f);
        heard.Clear();
        // Rewinding from the end to 11 s crosses D at 13 s yet adds only C, the emitter at 10 s,
        // before the new time.
        scene.ScrollToTime(11d);
        Assert.Equal(new[] { "C" }, heard);
        // Rewinding into the OneShot clip at 3 s crosses C and B and adds only B.
        scene.ScrollToTime(3d);
        Assert.Equal(new[] { "C", "B" }, heard);
        // A further rewind to 2.5 s crosses no emitter and adds nothing.
        scene.ScrollToTime(2.5d);
        Assert.Equal(new[] { "C", "B" }, heard);
    }
}

/// <summary>
/// Covers NarrativeTitle, the localized full-screen title card with its sound and its one-time load
/// of the next scene.
/// </summary>
public class NarrativeTitleTests : EngineTest
{
    /// <summary>
    /// A two-column term table whose bracketed pronoun sets are resolved per title index: index 1
    /// gives She and her, index 2 gives He, as the assertions show.
    /// </summary>
    private const string Terms = "Key,English\nTitles/Chapter,[[They/She/He]] wakes up\nTitles/Sub,[[their/her/his]] first day\n";

    [Fact]
    public void TitleCardShowsTheResolvedTitlePlaysItsSoundAndLoadsOnce()
    {
        LocalizationManager.LoadLanguageData(Terms);
        int loads = 0;
        // Counts loads of the next scene so that calling LoadLevel twice can be checked to load it
        // once.
        SceneManager.sceneLoaded += (s, m) => { if (s.path == NarrativeScenes.NextScenePath) loads++; };
        var title = NarrativeTitle.Load(1, t =>
        {
            t.fullscreenTextString = "Titles/Chapter";
            t.secondaryFullscreenTextString = "Titles/Sub";
            t.fullscreenTextType = FullscreenTextManager.FullscreenTextType.TextAndMesh;
        });

        // TextAndMesh joins title and subtitle in Title and Subtitle styles separated by a blank
        // line, hides the editor frame and shows the mesh parent.
        Assert.Equal("<style=\"Title\">She wakes up</style>\n\n<style=\"Subtitle\">her first day</style>", title.textComponent.text);
        Assert.False(title.objectDisplayEditorFrame.gameObject.activeSelf);
        Assert.True(title.objectDisplayParent.gameObject.activeSelf);
        // With the fade-in wait left as loaded, the sound waits for the fade: no one-shot at 0.4
        // s, exactly one by 0.6 s.
        Host.RunFor(0.4f);
        Assert.DoesNotContain(RuntimeManager.PlayedOneShots, s => s.Path == NarrativeTitle.Sound);
        Host.RunFor(0.2f);
        Assert.Single(RuntimeManager.PlayedOneShots, s => s.Path == NarrativeTitle.Sound);

        // LoadLevel is called twice after the opening fade; 0.9 s later the title scene is still
        // active, the next scene follows, and a further second confirms only one load.
        Assert.True(Host.RunUntil(() => !title.sceneTransitionManager.IsCurrentlyFading()));
        title.LoadLevel();
        title.LoadLevel();
        Host.RunFor(0.9f);
        Assert.Equal(NarrativeTitle.ScenePath, SceneManager.GetActiveScene().path);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().path == NarrativeScenes.NextScenePath, 600));
        Host.RunFor(1f);
        Assert.Equal(1, loads);
    }

    [Fact]
    public void JustTextHidesTheMeshPlaysAtOnceWhenAskedAndIgnoresLoadDuringTheOpeningFade()
    {
        LocalizationManager.LoadLanguageData(Terms);
        var title = NarrativeTitle.Load(2, t =>
        {
            t.fullscreenTextString = "Titles/Chapter";
            // Turning the fade-in wait off plays the sound as soon as the card loads.
            t.triggerAudioEventWhenFadeInCompleted = false;
        });

        // With only a title and no text type set, the plain resolved text appears without style
        // tags and both mesh objects are hidden.
        Assert.Equal("He wakes up", title.textComponent.text);
        Assert.False(title.objectDisplayParent.gameObject.activeSelf);
        Assert.False(title.objectDisplayLayoutElement.gameObject.activeSelf);
        Assert.Single(RuntimeManager.PlayedOneShots, s => s.Path == NarrativeTitle.Sound);

        // LoadLevel called 0.1 s in, during the opening fade, is ignored: after the fade-out time
        // plus half a second nothing is loading and the title scene is still active.
        Host.RunFor(0.1f);
        title.LoadLevel();
        Host.RunFor(title.fadeOutTime + 0.5f);
        Assert.False(LevelManager.Instance.IsLoading());
        Assert.Equal(NarrativeTitle.ScenePath, SceneManager.GetActiveScene().path);
    }
}

/// <summary>
/// Covers LerpColorPalettes_Timeline, which blends two palettes by a 0–1 time and writes every
/// colour into PostProcessing.
/// </summary>
public class NarrativePaletteTests : EngineTest
{
    /// <summary>
    /// Each name is paired with the PostProcessing.ColorChannel of the same index, so this order
    /// must follow that enum.
    /// </summary>
    private static readonly string[] Channels =
    {
        "PaperColor", "CyanColor", "MagentaColor", "YellowColor", "CharacterBody", "CharacterFace", "EndOfLevelTrigger",
        "GridVisualisationColor", "SelectedTilesColor", "BackgroundColor", "FrameColor", "ObstacleTopColor", "ObstacleSideColor", "TextAndUiColor",
    };

    /// <summary>
    /// Reads a colour field by name through reflection; GetField returns null for a missing or
    /// non-public field, so GetValue would then throw.
    /// </summary>
    private static Color Field(ColorPaletteScriptableObject palette, string name) => (Color)typeof(ColorPaletteScriptableObject).GetField(name).GetValue(palette);

    [Fact]
    public void SerializedTimeBlendsAllFourteenColoursIntoPostProcessing()
    {
        var post = Make<PostProcessing>();
        // A blend speed of zero, so the channels can be compared to exact blended colours right
        // after a step.
        post.blendSpeedInSeconds = 0f;
        var palette1 = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        var palette2 = ScriptableObject.CreateInstance<ColorPaletteScriptableObject>();
        for (int i = 0; i < Channels.Length; i++)
        {
            // Channel i is (i/14, 0, 1) in the first palette and (1, i/14, 0) in the second, so
            // both ends differ on every channel.
            typeof(ColorPaletteScriptableObject).GetField(Channels[i]).SetValue(palette1, new Color(i / 14f, 0f, 1f, 1f));
            typeof(ColorPaletteScriptableObject).GetField(Channels[i]).SetValue(palette2, new Color(1f, i / 14f, 0f, 1f));
        }
        var go = LevelScene.Inactive("Palette Blend");
        var blend = go.AddComponent<LerpColorPalettes_Timeline>();
        blend.palette1 = palette1;
        blend.palette2 = palette2;
        go.SetActive(true);
        // Ten frames after activation, with no time set, every channel equals the first palette.
        Host.Run(10);

        void AssertBlend(float t)
        {
            for (int i = 0; i < Channels.Length; i++)
            {
                Color expected = Color.Lerp(Field(palette1, Channels[i]), Field(palette2, Channels[i]), t);
                Color actual = PostProcessing.GetColorChannel((PostProcessing.ColorChannel)i);
                Assert.True(((Vector4)expected - (Vector4)actual).magnitude < 1e-4f, $"{Channels[i]} at {t}: {actual} != {expected}");
            }
        }

        AssertBlend(0f);
        // SetSerializedTime applies at once; writing serializedTime directly takes effect after
        // one Step.
        blend.SetSerializedTime(0.25f);
        AssertBlend(0.25f);
        blend.serializedTime = 1f;
        Host.Step();
        AssertBlend(1f);

        // A second blender given time 0.75 before activation applies it once running, so the
        // channels show 0.75 rather than the first blender's 1.
        var early = LevelScene.Inactive("Early Blend").AddComponent<LerpColorPalettes_Timeline>();
        (early.palette1, early.palette2, early.serializedTime) = (palette1, palette2, 0.75f);
        early.gameObject.SetActive(true);
        Host.Run(10);
        AssertBlend(0.75f);
        Assert.Empty(Host.Errors);
    }
}

/// <summary>
/// Covers VideoPlayerFinished, which starts a video once it is ready and raises events at its start
/// and end.
/// </summary>
public class NarrativeVideoTests : EngineTest
{
    [Fact]
    public void VideoPlaysOncePreparedAndRunsItsStartAndFinishEvents()
    {
        var go = LevelScene.Inactive("Video");
        var player = go.AddComponent<VideoPlayer>();
        // A 2-second clip, so 2.1 s of running passes its end.
        player.clip = new VideoClip("intro", 2d);
        var finished = go.AddComponent<VideoPlayerFinished>();
        finished.videoPlayer = player;
        var events = new List<string>();
        finished.onVideoStartedEvents.AddListener(() => events.Add("started"));
        finished.onVideoFinishedEvents.AddListener(() => events.Add("finished"));
        go.SetActive(true);
        // Nothing plays on activation; one Step later the video plays and only the started event
        // has fired.
        Assert.False(player.isPlaying);

        Host.Step();
        Assert.True(player.isPlaying);
        Assert.Equal(new[] { "started" }, events);

        // After the clip ends the finished event fires once and playback stops.
        Host.RunFor(2.1f);
        Assert.Equal(new[] { "started", "finished" }, events);
        Assert.False(player.isPlaying);
    }
}

/// <summary>
/// Covers Spleen, which spawns sprite children that face the camera, fade and grow in, and are
/// erased by shrinking and fading out.
/// </summary>
public class NarrativeSpleenTests : EngineTest
{
    /// <summary>
    /// Builds a Spleen with one 4×4 sprite, three spawns and a one-second fade-in, applies the
    /// optional setup, then activates it so Spleen starts with those values.
    /// </summary>
    private static Spleen MakeSpleen(Transform camera, System.Action<Spleen> setup = null)
    {
        var go = LevelScene.Inactive("Spleen");
        var spleen = go.AddComponent<Spleen>();
        spleen.cameraTransformOverride = camera;
        spleen.sprites.Add(Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one / 2));
        spleen.spleenMaterial = new Material(Shader.Find("Spleen"));
        spleen.numberOfSpleensToSpawn = 3;
        spleen.fadeInTime = 1f;
        setup?.Invoke(spleen);
        go.SetActive(true);
        return spleen;
    }

    [Fact]
    public void SpleensSpawnGrowFacingTheCameraAndAreErased()
    {
        // A fixed random seed keeps spawn timings the same on every run.
        Random.InitState(7);
        var camera = new GameObject("Camera").transform;
        camera.rotation = Quaternion.Euler(30f, 45f, 0f);
        var spleen = MakeSpleen(camera);
        // No spawn exists at 0.45 s; all three exist by 1.55 s.
        Host.RunFor(0.45f);
        Assert.Equal(0, spleen.transform.childCount);

        Host.RunFor(1.1f);
        Assert.Equal(3, spleen.transform.childCount);
        // By 2.75 s each child has faded in, grown to nearly full scale and faces against the
        // camera's forward, a dot product of −1.
        Host.RunFor(1.2f);
        foreach (Transform child in spleen.transform)
        {
            var sprite = child.GetComponent<SpriteRenderer>();
            Assert.NotNull(sprite.sprite);
            Assert.InRange(sprite.material.GetFloat("_FadeIn"), 0.95f, 1f);
            Assert.InRange(child.localScale.x, 0.95f, 1f);
            Assert.Equal(-1f, Vector3.Dot(child.forward, camera.forward), 3);
        }

        // Erasing shrinks and fades the children: at 0.5 s both are near half, and by 1.2 s the
        // Spleen itself is destroyed, which Unity's overloaded == reports as null.
        spleen.EraseSpleens();
        Host.RunFor(0.5f);
        Transform first = spleen.transform.GetChild(0);
        Assert.InRange(first.localScale.x, 0.3f, 0.7f);
        Assert.InRange(first.GetComponent<SpriteRenderer>().material.GetFloat("_FadeIn"), 0.3f, 0.7f);
        Host.RunFor(0.7f);
        Assert.True(spleen == null);
    }

    [Fact]
    public void NegativeSpawnTimeSpawnsNothingAndReenablingSpawnsNoMore()
    {
        var camera = new GameObject("Camera").transform;
        // A negative spawn timer spawns nothing, and a Spleen toggled off and on after spawning
        // keeps its single child.
        var none = MakeSpleen(camera, s => s.spawnTimer = new Vector2(-2f, -1f));
        var once = MakeSpleen(camera, s => s.numberOfSpleensToSpawn = 1);
        Host.RunFor(2f);
        once.enabled = false;
        once.enabled = true;
        Host.RunFor(2f);

        Assert.Equal(0, none.transform.childCount);
        Assert.Equal(1, once.transform.childCount);
    }
}

/// <summary>
/// Covers small UI helpers: gamepad auto-scroll, nested scroll views, text fitted to a sprite,
/// width from child count, canvas scaler matching and safe-area anchors.
/// </summary>
public class NarrativeUiHelperTests : EngineTest
{
    private static RectTransform UiRect(string name, Transform parent, Vector2 size) => NarrativeScenes.Rect<RectTransform>(name, parent, size);

    /// <summary>A scroll view: viewport of the given size, content anchored at its top-left.</summary>
    private static T ScrollView<T>(string name, Transform parent, Vector2 view, Vector2 content, bool horizontal) where T : ScrollRect
    {
        var scroll = NarrativeScenes.Rect<T>(name, parent, view);
        scroll.horizontal = horizontal;
        scroll.vertical = !horizontal;
        scroll.viewport = UiRect(name + " Viewport", scroll.transform, view);
        scroll.content = UiRect(name + " Content", scroll.viewport, content);
        // A top-left anchor and pivot make the content's origin its top edge, so vertical
        // normalized position 1 shows the first entry.
        scroll.content.anchorMin = scroll.content.anchorMax = scroll.content.pivot = new Vector2(0f, 1f);
        return scroll;
    }

    [Fact]
    public void AutoScrollKeepsTheGamepadSelectionInView()
    {
        // A PlayerInput with three named actions on the Gamepad scheme; auto-scroll follows the
        // selection only while that scheme is active.
        var input = LevelScene.Inactive("Input");
        var playerInput = input.AddComponent<PlayerInput>();
        playerInput.actions = ScriptableObject.CreateInstance<InputActionAsset>();
        foreach (string action in new[] { "PuzzleInteract", "MovementDelta", "CursorPosition" }) playerInput.actions.AddAction(action);
        playerInput.currentControlScheme = "Gamepad";
        input.AddComponent<InputManager>().playerInput = playerInput;
        input.SetActive(true);
        Make<EventSystem>();
        var canvas = UiRect("Canvas", null, new Vector2(1920f, 1080f));
        canvas.gameObject.AddComponent<Canvas>();
        // A 200-high viewport over 500-high content holding five 100-high entries, leaving 300
        // units to scroll.
        var scroll = ScrollView<ScrollRect>("List", canvas, new Vector2(400f, 200f), new Vector2(400f, 500f), false);
        var buttons = Enumerable.Range(0, 5).Select(i => NarrativeScenes.Rect<Button>("Entry " + i, scroll.content, new Vector2(400f, 100f)).gameObject).ToList();
        scroll.gameObject.AddComponent<ScrollRectAutoScroll>();
        Host.Step();
        // The list starts at the top, position 1.
        Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);

        EventSystem.current.SetSelectedGameObject(buttons[1]);
        Host.Step();
        // Selecting entry 1 scrolls to 0.75; selecting the last entry scrolls to the bottom, 0.
        Assert.Equal(0.75f, scroll.verticalNormalizedPosition, 3);
        EventSystem.current.SetSelectedGameObject(buttons[4]);
        Host.Step();
        Assert.Equal(0f, scroll.verticalNormalizedPosition, 3);

        // Under Keyboard, selecting the first entry leaves the view at the bottom.
        playerInput.currentControlScheme = "Keyboard";
        EventSystem.current.SetSelectedGameObject(buttons[0]);
        Host.Step();
        Assert.Equal(0f, scroll.verticalNormalizedPosition, 3);

        scroll.GetComponent<ScrollRectAutoScroll>()._elements.RemoveRange(1, 4); // a list of one stays at the top
        playerInput.currentControlScheme = "Gamepad";
        // Back on Gamepad with one tracked element, the view returns to the top without any new
        // selection.
        Host.Step();
        Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);
    }

    [Fact]
    public void NestedScrollRectHandsCrossAxisDragsToItsParent()
    {
        var canvas = UiRect("Canvas", null, new Vector2(1920f, 1080f));
        canvas.gameObject.AddComponent<Canvas>();
        // A horizontal outer view, 400 wide over 1200 of content, holds a vertical inner view, 300
        // high over 900 of content.
        var outer = ScrollView<ScrollRect>("Pages", canvas, new Vector2(400f, 400f), new Vector2(1200f, 400f), true);
        var inner = ScrollView<NestedScrollRect>("Page", outer.content, new Vector2(300f, 300f), new Vector2(300f, 900f), false);
        Host.Step();
        Vector2 outerStart = outer.content.anchoredPosition, innerStart = inner.content.anchoredPosition;

        // Sends initialize, begin and drag events to the inner view, with the pointer moved by
        // four times the step.
        void Drag(Vector2 step)
        {
            var data = new PointerEventData(null) { position = Vector2.zero, delta = step };
            ExecuteEvents.Execute(inner.gameObject, data, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.Execute(inner.gameObject, data, ExecuteEvents.beginDragHandler);
            data.position = step * 4f;
            ExecuteEvents.Execute(inner.gameObject, data, ExecuteEvents.dragHandler);
        }

        // A mostly horizontal drag of (−25, 2) moves the outer content 100 left and leaves the
        // inner content still, so the cross-axis drag went to the parent.
        Drag(new Vector2(-25f, 2f));
        Assert.Equal(outerStart.x - 100f, outer.content.anchoredPosition.x, 2);
        Assert.Equal(innerStart, inner.content.anchoredPosition);
        // End the drag and reset the outer content before the vertical case.
        ExecuteEvents.Execute(inner.gameObject, new PointerEventData(null), ExecuteEvents.endDragHandler);
        outer.content.anchoredPosition = outerStart;

        // A mostly vertical drag of (2, 25) stays in the inner view, moving its content up by 100
        // while the outer stays put.
        Drag(new Vector2(2f, 25f));
        Assert.Equal(innerStart.y + 100f, inner.content.anchoredPosition.y, 2);
        Assert.Equal(outerStart, outer.content.anchoredPosition);
    }

    [Fact]
    public void FitTextTransformMatchesTheSpriteLessTheOffset()
    {
        // A 20×10 sprite gives the text a size of 15×5, 5 less on each axis, and its anchored
        // position (3, 4) is reset to zero.
        var fit = Make<FitTextTransformIntoPanel>();
        fit.rectTransform = UiRect("Text", fit.transform, new Vector2(1f, 1f));
        fit.rectTransform.anchoredPosition = new Vector2(3f, 4f);
        fit.rendererToMatch = fit.gameObject.AddComponent<SpriteRenderer>();
        fit.rendererToMatch.size = new Vector2(20f, 10f);
        Host.Step();
        Assert.Equal(new Vector2(15f, 5f), fit.rectTransform.sizeDelta);
        Assert.Equal(Vector2.zero, fit.rectTransform.anchoredPosition);
    }

    [Fact]
    public void WidthIsMultipliedByTheChildCountWithSpacingAndPadding()
    {
        var go = LevelScene.Inactive("Row");
        var rect = go.AddComponent<RectTransform>();
        var layout = go.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = 10f;
        layout.padding = new RectOffset(5, 15, 0, 0);
        var multiply = go.AddComponent<MultiplyWidthByChildCount>();
        multiply.rectWidthToMultiply = UiRect("Template", null, new Vector2(100f, 50f));
        for (int i = 0; i < 3; i++) UiRect("Child " + i, rect, new Vector2(100f, 50f));
        go.SetActive(true);
        // The first width is read after 0.15 s of running.
        Host.RunFor(0.15f);
        Assert.Equal(340f, rect.sizeDelta.x, 3); // 3 × 100 + 2 × 10 spacing + 20 padding

        // Adding a fourth child updates the width with no frame run: 4 × 100 + 3 × 10 spacing + 20
        // padding = 450.
        UiRect("Child 3", rect, new Vector2(100f, 50f));
        Assert.Equal(450f, rect.sizeDelta.x, 3);
    }

    [Theory]
    [InlineData(2400, 1080, 1f)]
    [InlineData(1440, 1080, 0f)]
    [InlineData(1920, 1080, 0f)]
    public void CanvasScalerMatchesHeightOnlyOnScreensWiderThanTheReference(int width, int height, float match)
    {
        Screen.width = width;
        Screen.height = height;
        var go = LevelScene.Inactive("Canvas");
        var scaler = go.AddComponent<CanvasScaler>();
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        go.AddComponent<SetCanvasScalerMatchWidthHeightParam>().canvasScaler = scaler;
        go.SetActive(true);
        Assert.Equal(match, scaler.matchWidthOrHeight);
    }

    [Theory]
    [InlineData(SetSafeArea.ConformAxisToSafeArea.ConformBothAxes, 0.025f, 0.04f, 0.975f, 0.94f)]
    [InlineData(SetSafeArea.ConformAxisToSafeArea.ConformXOnly, 0.025f, 0f, 0.975f, 1f)]
    [InlineData(SetSafeArea.ConformAxisToSafeArea.ConformYOnly, 0f, 0.04f, 1f, 0.94f)]
    [InlineData(SetSafeArea.ConformAxisToSafeArea.ConformNone, 0.5f, 0.5f, 0.5f, 0.5f)]
    public void SafeAreaSetsThePanelAnchors(SetSafeArea.ConformAxisToSafeArea mode, float minX, float minY, float maxX, float maxY)
    {
        Screen.width = 2000;
        Screen.height = 1000;
        Screen.safeArea = new Rect(50f, 40f, 1900f, 900f);
        var go = LevelScene.Inactive("Safe Panel");
        var panel = go.AddComponent<RectTransform>();
        go.AddComponent<SetSafeArea>().conformAxisToSafeArea = mode;
        go.SetActive(true);
        Assert.True((new Vector2(minX, minY) - panel.anchorMin).magnitude < 1e-4f, panel.anchorMin.ToString());
        Assert.True((new Vector2(maxX, maxY) - panel.anchorMax).magnitude < 1e-4f, panel.anchorMax.ToString());
    }
}

/// <summary>
/// Covers the scrolling level camera, which follows the player along x, scrubs the director with it
/// and opens story texts.
/// </summary>
public class NarrativeScrollingCameraTests : EngineTest
{
    [Fact]
    public void CameraFollowsTheLeastAdvancedTileForwardScrubsAndOpensEachTextOnce()
    {
        // Loads the level with one story text, keyed Story/Forward, placed at 0.45.
        var camera = NarrativeScrollingLevel.Load(out LevelScene scene, (0.45f, "Story/Forward"));
        // The expected camera position for a tile x on a 0–7 track, lerped between the camera's
        // start and end positions.
        Vector3 CameraAt(float x) => Vector3.Lerp(camera.cameraStartPosition, camera.cameraEndPosition, x / 7f);
        RevealText text = InteractableInterfaceSystem.Instance.interactableInterfaceElements.Single().textWindow.revealText;
        float playerX = scene.TileAt(2, 2).tileTransform.position.x;
        // The camera starts at the player tile's x and has no parent.
        Assert.Equal(CameraAt(playerX), camera.cameraTransform.position);
        Assert.Null(camera.cameraTransform.parent);

        // After moving the player one tile right, 0.8 s in, the camera is between the old and new
        // positions and input is locked.
        Assert.True(scene.Drag(2, 2, Vector2.right));
        playerX = scene.TileAt(3, 2).tileTransform.position.x;
        Host.RunFor(0.8f);
        Assert.False(InputManager.Instance.AllowInteract);
        Assert.InRange(camera.cameraTransform.position.x, CameraAt(playerX - 1f).x + 0.01f, CameraAt(playerX).x - 0.01f);

        // By 1.8 s the camera has arrived, director time is 15 s × playerX / 7, and the text
        // window shows "Onward" with input still locked.
        Host.RunFor(1f);
        Assert.Equal(CameraAt(playerX), camera.cameraTransform.position);
        Assert.Equal(15d * playerX / 7d, camera.playableDirector.time, 3);
        Assert.True(InteractableInterfaceSystem.Instance.IsAnyWindowVisible());
        Assert.Equal("Onward", text.textComponent.text);
        Assert.False(InputManager.Instance.AllowInteract);

        // Two ForwardText calls finish the text, and input must reopen within the limit of 120.
        text.ForwardText();
        text.ForwardText();
        Assert.True(Host.RunUntil(() => InputManager.Instance.AllowInteract, 120));
        // A second move right opens no text window and leaves input open, so the story text opens
        // only once.
        Assert.True(scene.Drag(3, 2, Vector2.right));
        playerX = scene.TileAt(4, 2).tileTransform.position.x;
        Host.RunFor(2f);
        Assert.Equal(CameraAt(playerX), camera.cameraTransform.position);
        Assert.False(InteractableInterfaceSystem.Instance.IsAnyWindowVisible());
        Assert.True(InputManager.Instance.AllowInteract);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CameraNeverMovesBackAndThenKeepsInputOpen()
    {
        var camera = NarrativeScrollingLevel.Load(out LevelScene scene);
        Vector3 start = camera.cameraTransform.position;
        double time = camera.playableDirector.time;

        // Moving the player left still places it on tile (1, 2), but input stays open and neither
        // camera nor director time moves back.
        Assert.True(scene.Drag(2, 2, Vector2.left));
        Assert.True(scene.TileAt(1, 2) is PlayerTile);
        Host.RunFor(0.8f);
        Assert.True(InputManager.Instance.AllowInteract);
        Host.RunFor(1f);
        Assert.Equal(start, camera.cameraTransform.position);
        Assert.Equal(time, camera.playableDirector.time, 4);
    }
}
