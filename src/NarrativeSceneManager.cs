/*
 * Turns horizontal scrolling of a ScrollRect into scrubbing of a PlayableDirector timeline, and
 * also drives a two-value progress shader, light haptic ticks and a tutorial particle hint.
 * Initialize widens the scroll content and shows the first frame. Scroll changes then arrive in
 * OnScrollRectChange, which moves the timeline and resets the hint timer. Update counts toward the
 * hint only while the view sits in the first third of the scroll range. LoadNextScene freezes
 * scrubbing, starts a fade and loads the next scene one second later.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using UnityEngine.Playables;


public class NarrativeSceneManager : InteractionManager
{
        
    [Space]
    [Range(2, 180)]
    public int scrollDistance = 6;
    
    
    [Header("Max Scroll Overshoot")] 
    public float scrollOvershoot = 0.05f;

    [Range(0f, 1f)]
    public float progressIndicatorMidpointOffset = 0.7723824f;
    
    public bool useOffset = true;
    
    public PlayableDirector playableDirector;

    public Button endSequenceButton;

    public ScrollRect scrollRect;
    
    [Header("Progress Indicator Related")]
    public Image progressIndicator;
    private Material _progressIndicatorMaterialInstance;
    private const string PROGRESS_INDICATOR_PERCENT_1 = "_Percentage1";
    private const string PROGRESS_INDICATOR_PERCENT_2 = "_Percentage2";
    
    [Header("Tutorial Indicator Related")]
    public ParticleSystem tutorialParticles;
    public float showTutorialTime = 3f;
    
    [Header("Scene Loading Related")]
    public SceneReference sceneToLoad;

    private bool _triggeredLoadNextScene = false;
    private float _lastVibrateValue;
    
    private float _tutorialTimer;
    private bool _hasShownParticles;

    protected override void Initialize()
    {
        // Works on a copy of the Image's material, so the SetFloat calls below change only this
        // indicator.
        _progressIndicatorMaterialInstance = Instantiate(progressIndicator.material);
        progressIndicator.material = _progressIndicatorMaterialInstance;

        RectTransform tmpRectTransform = scrollRect.content;
        // The content is scrollDistance viewports wide, so the default of 6 gives six viewport
        // widths of scrolling.
        tmpRectTransform.sizeDelta = new Vector2(scrollRect.viewport.rect.width * scrollDistance, tmpRectTransform.sizeDelta.y);
        scrollRect.content = tmpRectTransform;
        
        UpdatePlayableDirector(0f);

        _tutorialTimer = 0f;

        base.Initialize();
    }
    
    public override void OnTap(Vector2 tapPoint)
    {
        tutorialParticles.Emit(1);
    }
    
    // Update is called once per frame
    void Update()
    {
        if (scrollRect.normalizedPosition.x > 0.333f) return;

        // The first hint waits showTutorialTime seconds without scrolling. After a hint has shown,
        // later ones wait its square, so the default 3 becomes 9 seconds.
        if (_tutorialTimer < (_hasShownParticles ? Mathf.Pow(showTutorialTime, 2f) : showTutorialTime))
        {
            _tutorialTimer += Time.deltaTime;
            return;
        }
        
        StartTutorialParticleSystem();
    }

    private void StartTutorialParticleSystem()
    {
        _hasShownParticles = true;
        if (!tutorialParticles.isPlaying)
        {
            tutorialParticles.Play();
        }
    }

    private void StopTutorialParticleSystem()
    {
        tutorialParticles.Stop();
    }

    public void OnScrollRectChange(Vector2 scrollValue)
    {
        if (!_triggeredLoadNextScene)
        {
            UpdatePlayableDirector(scrollValue.x);
        }

        _tutorialTimer = 0f;
        StopTutorialParticleSystem();
    }

    private void UpdatePlayableDirector(float scrollValue)
    {
        // The end button shows only at the far end: with an overshoot of 0.05 the threshold is 1 -
        // 0.01 = 0.99.
        endSequenceButton.gameObject.SetActive(scrollValue > 1 - (scrollOvershoot / 5f));
        
        SetProgressIndicator(scrollValue);
        
        // https://forum.unity.com/threads/how-to-set-playabledirector-time-to-make-it-play-faster-or-slower.692244/

        float playableTimeT = Remap(scrollValue, 0, 1, scrollOvershoot, (1 - scrollOvershoot));
        
        // Scroll 0..1 maps, unclamped, onto scrollOvershoot..1-scrollOvershoot of the duration.
        // With 0.05, scroll 0.5 lands at half the duration and scroll 1 at 95 percent.
        playableDirector.time = playableDirector.duration * playableTimeT;
        // Manual update mode and a root speed of zero stop the director from advancing on its own,
        // so Play only evaluates the time set above. The graph is rebuilt first when invalid,
        // because GetRootPlayable needs a valid graph.
        playableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
        if (!playableDirector.playableGraph.IsValid())
            playableDirector.RebuildGraph();
        playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0d);
        playableDirector.Play();

        // Rounds the timeline position to a whole step from 0 to 10, so a haptic tick fires about
        // every tenth of the timeline and not every frame.
        UpdateVibration(Mathf.Round(Mathf.Abs(((float) playableDirector.time / (float) playableDirector.duration) * 10f)));
    }
    
    private void SetProgressIndicator(float t)
    {
        t = Remap(t, 0, 1, scrollOvershoot / 5f, 1f);
        
        t = Mathf.Clamp(t, -scrollOvershoot, 1f);
        
        float outT = t;

        if (useOffset)
        {
            // This piecewise remap puts progressIndicatorMidpointOffset at 0.5: with the default,
            // t of that value gives 0.5 and half of it gives 0.25. Percentage2 still receives the
            // unwarped t.
            if (t < progressIndicatorMidpointOffset)
            {
                outT = Remap(t, 0, progressIndicatorMidpointOffset, 0, 0.5f);
            }
            else 
            {
                outT = Remap(t, progressIndicatorMidpointOffset, 1f, 0.5f, 1f);
            }
        }
        
        _progressIndicatorMaterialInstance.SetFloat(PROGRESS_INDICATOR_PERCENT_1, outT);
        _progressIndicatorMaterialInstance.SetFloat(PROGRESS_INDICATOR_PERCENT_2, t);
    }
    
    #region SceneLoading
    
    public void LoadNextScene()
    {
        // -1 differs from every rounded step, so the UpdateVibration(0) call that follows always
        // ticks once.
        _lastVibrateValue = -1;
        UpdateVibration(0);
        _triggeredLoadNextScene = true;
        
        SceneTransitionManager.Instance.ToggleFade(false);
        // The flag set above already stops scroll events from moving the timeline. nameof keeps
        // the Invoke string in step with the method name.
        Invoke(nameof(LoadScene), 1f);
    }
    
    private void LoadScene()
    {
        LevelManager.Instance.LoadScene(sceneToLoad, true);
    }
    
    #endregion
    
    private void UpdateVibration(float newVibrateValue)
    {
        // Only a change of step fires the haptic and the tile movement audio. The audio is skipped
        // when no PlayerInputAudio instance exists.
        if(newVibrateValue != _lastVibrateValue)
        {
            ScrollVibration.Vibrate(ScrollVibration.HapticTypes.LightImpact);
            
            if (PlayerInputAudio.Instance != null)
                PlayerInputAudio.Instance.DoTileMovementAudio();

            _lastVibrateValue = newVibrateValue;
        }
    }

    private float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // Linear, unclamped mapping of from1..to1 onto from2..to2. If from1 equals to1, this
        // divides by zero.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
