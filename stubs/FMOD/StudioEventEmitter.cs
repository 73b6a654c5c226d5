// Stand-in for FMOD for Unity's StudioEventEmitter component (namespace FMODUnity), written for this
// project from its callers in src/. Records the parameters set on it (Parameters) for a host.
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>
    /// Plays the event at the path in Event. Play creates an instance if there is none and starts
    /// it; Stop stops and releases it (a later Play creates a new one). SetParameter reaches the
    /// instance only while one exists.
    /// </summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event = "";

        private EventInstance instance;
        private readonly Dictionary<string, float> recordedParameters = new Dictionary<string, float>();

        public EventInstance EventInstance => instance;

        /// <summary>Host read-back: the last value passed to SetParameter for each name.</summary>
        public IReadOnlyDictionary<string, float> Parameters => recordedParameters;

        public void Play()
        {
            if (string.IsNullOrEmpty(Event)) return;
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(Event);
            instance.start();
        }

        public void Stop()
        {
            if (!instance.isValid()) return;
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance = default;
        }

        public bool IsPlaying()
        {
            if (!instance.isValid()) return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            recordedParameters[name] = value;
            if (instance.isValid()) instance.setParameterByName(name, value, ignoreseekspeed);
        }
    }
}
