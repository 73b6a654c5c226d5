/*
 * Plays a tile-movement FMOD event and feeds it the scroll delta from the game state manager.
 * Awake registers the singleton, subscribes to OnScrollDeltaChanged when the interaction manager
 * is a GameStateManager, and creates one reusable event instance. OnDestroy removes that
 * subscription. DoTileMovementAudio starts the event, or rewinds it at most once per resetTime
 * while it is already playing.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class PlayerInputAudio : MonoBehaviour
{
    public static PlayerInputAudio Instance;

    [EventRef]
    public string tileMovementAudioEvent;
    [Space]
    public float resetTime = 0.125f;

    // Cached main audio event to play.
    private EventInstance _playTileAudioEvent;
    private GameStateManager _gameStateManager;

    private const string ScrollDeltaParameterName = "ScrollDelta";
    /// <summary>
    /// Time.time of the last rewind; it starts at 0.
    /// </summary>
    private float _lastResetTime;

    private void Awake()
    {
        if (Instance != null)
        {
            Debug.Log("There are multiple PlayerInputAudio components in the scene!", gameObject);
            return;
        }

        Instance = this;

        _gameStateManager = InteractionManager.Instance as GameStateManager;
        if (_gameStateManager != null)
        {
            _gameStateManager.OnScrollDeltaChanged += OnScrollDeltaChanged;
        }

        CreateAudioInstance();
    }

    // Setup for the audio.
    private void CreateAudioInstance()
    {
        _playTileAudioEvent = RuntimeManager.CreateInstance(tileMovementAudioEvent);
    }

    private void OnDestroy()
    {
        if (_gameStateManager != null)
        {
            _gameStateManager.OnScrollDeltaChanged -= OnScrollDeltaChanged;
        }

        Instance = null;
    }

    private void OnScrollDeltaChanged(float delta)
    {
        // Only the parameter changes here; the playback state of the event is left as it is.
        _playTileAudioEvent.setParameterByName(ScrollDeltaParameterName, delta);
    }

    public void DoTileMovementAudio()
    {
        // Check if the audio is playing, if so, only restart its timeline once the reset time has passed.
        _playTileAudioEvent.getPlaybackState(out PLAYBACK_STATE state);
        if (state == PLAYBACK_STATE.PLAYING)
        {
            float time = Time.time;

            // E.g. with resetTime 0.125, calls at 1.0, 1.1 and 1.2 s rewind only at 1.0 and 1.2,
            // because the 0.1 s gap is not above 0.125.
            if (Mathf.Abs(_lastResetTime - time) > resetTime)
            {
                _playTileAudioEvent.setTimelinePosition(0);
                _lastResetTime = time;
            }

            return;
        }

        // Else, play the audio.
        _playTileAudioEvent.start();
    }
}
