/*
 * Drives an FMOD event from the scroll delta of the tile this component sits under, and starts and
 * stops it by two inspector choices. Initialize runs 0.1 s after Start and skips ghost tiles. It
 * subscribes to scroll-delta changes and, for the state-based start modes, to interaction-state
 * changes, then creates the event instance. A state change only queues a start, which happens on
 * the next scroll-delta change while the tile is on the active path. That same call turns the
 * delta into a per-second velocity parameter. OnDestroy removes the same subscriptions and
 * releases the event.
 */
using FMOD.Studio;
using UnityEngine;

public class TileScrollingAudioParameter : MonoBehaviour
{
    [FMODUnity.EventRef]
    public string scrollDeltaParameterEvent;
    public string scrollDeltaParameterName = "ScrollDelta";

    [Space]
    public WhenToStartAudioEvent whenToStartAudioEvent;
    public WhenToEndAudioEvent whenToEndAudioEvent;

    /// <summary>
    /// AtStart plays as soon as the instance is created, OnDeltaChange calls start on every delta
    /// change for a path tile, and the other three wait for the matching interaction state.
    /// </summary>
    public enum WhenToStartAudioEvent
    {
        AtStart,
        OnDeltaChange,
        OnMovement,
        OnMomentum,
        OnIdle,
    }

    /// <summary>
    /// Stops are applied only in the state-change handler, which is subscribed only for the
    /// OnMovement, OnMomentum and OnIdle start modes, so with AtStart or OnDeltaChange this choice
    /// has no effect.
    /// </summary>
    public enum WhenToEndAudioEvent
    {
        Never,
        OnMovement,
        OnMomentum,
        OnIdle,
    }

    [Space]
    [Header("Debug Data")]
    public float currentScrollDeltaValue;
    public float currentVelocity;

    // Cached main audio event to play.
    private EventInstance _playScrollDeltaAudioEvent;
    private GameStateManager _gameStateManager;
    private Tile _tile;

    /// <summary>
    /// Set by a matching state change and cleared once OnScrollDeltaChanged performs the start.
    /// </summary>
    private bool _queueStartAudio;

    // On level loaded, do the following.
    private void Start()
    {
        Invoke(nameof(Initialize), 0.1f);
    }

    private void Initialize()
    {
        _tile = GetComponentInParent<Tile>();
        // Ghost tiles return before subscribing or creating an instance, and OnDestroy makes the
        // same test so it leaves them alone too.
        if (_tile.isGhostTile)
        {
            return;
        }

        _gameStateManager = InteractionManager.Instance as GameStateManager;
        if (_gameStateManager != null)
        {
            _gameStateManager.OnScrollDeltaChanged += OnScrollDeltaChanged;

            // If the appropriate state, add an event waiter.
            if (whenToStartAudioEvent == WhenToStartAudioEvent.OnMovement
                || whenToStartAudioEvent == WhenToStartAudioEvent.OnMomentum
                || whenToStartAudioEvent == WhenToStartAudioEvent.OnIdle)
            {
                // This condition matches the one in OnDestroy, so every handler added here is
                // removed there.
                _gameStateManager.OnInteractionStateChanged += OnInteractionStateChangedStartAudioEvent;
            }
        }

        // Create the event instance for later use.
        CreateAudioInstance();
    }

    // Setup for the audio.
    private void CreateAudioInstance()
    {
        _playScrollDeltaAudioEvent = FMODUnity.RuntimeManager.CreateInstance(scrollDeltaParameterEvent);

        if (whenToStartAudioEvent == WhenToStartAudioEvent.AtStart)
        {
            _playScrollDeltaAudioEvent.start();
        }
    }

    private void OnInteractionStateChangedStartAudioEvent(InteractionManager.InteractionState state)
    {
        switch (whenToStartAudioEvent)
        {
            case WhenToStartAudioEvent.OnMovement:
            if (state == InteractionManager.InteractionState.moving)
            {
                _queueStartAudio = true;
                Debug.Log("Movement");
            }
            break;

            case WhenToStartAudioEvent.OnMomentum:
            if (state == InteractionManager.InteractionState.momentum)
            {
                _queueStartAudio = true;
            }
            break;

            case WhenToStartAudioEvent.OnIdle:
            if (state == InteractionManager.InteractionState.idle)
            {
                _queueStartAudio = true;
            }
            break;
        }

        // Checked after the start switch, so when both choices name the same state the start is
        // queued and the event is stopped with fade-out in the same call.
        switch (whenToEndAudioEvent)
        {
            case WhenToEndAudioEvent.OnMovement:
            if (state == InteractionManager.InteractionState.moving)
            {
                _playScrollDeltaAudioEvent.stop(STOP_MODE.ALLOWFADEOUT);
            }
            break;

            case WhenToEndAudioEvent.OnMomentum:
            if (state == InteractionManager.InteractionState.momentum)
            {
                _playScrollDeltaAudioEvent.stop(STOP_MODE.ALLOWFADEOUT);
                Debug.Log("Momentum");
            }
            break;

            case WhenToEndAudioEvent.OnIdle:
            if (state == InteractionManager.InteractionState.idle)
            {
                _playScrollDeltaAudioEvent.stop(STOP_MODE.ALLOWFADEOUT);
            }
            break;
        }
    }

    private void OnDestroy()
    {
        if (_tile.isGhostTile)
        {
            return;
        }

        if (_gameStateManager != null)
        {
            _gameStateManager.OnScrollDeltaChanged -= OnScrollDeltaChanged;

            // If the appropriate state, remove the event waiter.
            if (whenToStartAudioEvent == WhenToStartAudioEvent.OnMovement
                || whenToStartAudioEvent == WhenToStartAudioEvent.OnMomentum
                || whenToStartAudioEvent == WhenToStartAudioEvent.OnIdle)
            {
                _gameStateManager.OnInteractionStateChanged -= OnInteractionStateChangedStartAudioEvent;
            }
        }

        // Stopped with fade-out, then released so FMOD frees the instance once it has stopped.
        _playScrollDeltaAudioEvent.stop(STOP_MODE.ALLOWFADEOUT);
        _playScrollDeltaAudioEvent.release();
    }

    private void OnScrollDeltaChanged(float delta)
    {
        // If the path contains this tile, then update the audio settings.
        if (PathManager.Instance.pathObject != null && PathManager.Instance.pathObject.path.Contains(_tile))
        {
            if (whenToStartAudioEvent == WhenToStartAudioEvent.OnDeltaChange)
            {
                _playScrollDeltaAudioEvent.start();
            }

            if (_queueStartAudio)
            {
                _playScrollDeltaAudioEvent.start();
                _queueStartAudio = false;
            }

            // Turns the frame's delta into a rate per second; e.g. a delta of 0.05 over a 0.02 s
            // frame gives 2.5.
            float velocity = delta / Time.deltaTime;
            _playScrollDeltaAudioEvent.setParameterByName(scrollDeltaParameterName, velocity);

            // Shown in the inspector for debugging and not read by this code.
            currentScrollDeltaValue = delta;
            currentVelocity = velocity;
        }
    }
}
