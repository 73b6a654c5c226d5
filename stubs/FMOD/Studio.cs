// Stand-in for FMOD Studio's event instances and buses (namespace FMOD.Studio), written for this
// project from its callers in src/. No sound is made: each handle points at a shared record whose
// playback state, parameters, timeline position, 3D attributes and volume read back.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    /// <summary>What the stand-in keeps for one created event instance.</summary>
    internal sealed class EventRecord
    {
        internal string Path;
        internal bool Valid = true;
        internal bool Released;
        internal PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        internal float TimelineSeconds;
        internal ATTRIBUTES_3D Attributes;
        internal readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
    }

    /// <summary>
    /// Handle to an event instance. A default handle is invalid: its calls return
    /// ERR_INVALID_HANDLE and change nothing. Events never end on their own here (their length is
    /// unknown), so an instance plays until it is stopped; while playing its timeline advances
    /// with unscaled frame time.
    /// </summary>
    public struct EventInstance
    {
        internal EventRecord record;

        internal EventInstance(EventRecord record)
        {
            this.record = record;
        }

        private bool Live => record != null && record.Valid;

        public bool isValid() => Live;

        public RESULT start()
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            record.State = PLAYBACK_STATE.PLAYING;
            record.TimelineSeconds = 0f;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            record.State = PLAYBACK_STATE.STOPPED;
            if (record.Released) record.Valid = false;
            return RESULT.OK;
        }

        /// <summary>Marks the instance for destruction once it has stopped (at once if it is stopped).</summary>
        public RESULT release()
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            record.Released = true;
            if (record.State == PLAYBACK_STATE.STOPPED) record.Valid = false;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            if (!Live)
            {
                state = PLAYBACK_STATE.STOPPED;
                return RESULT.ERR_INVALID_HANDLE;
            }
            state = record.State;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            record.Parameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>The last value set for the parameter; ERR_EVENT_NOTFOUND (and 0) if it was never set.</summary>
        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            if (name == null || !record.Parameters.TryGetValue(name, out value)) return RESULT.ERR_EVENT_NOTFOUND;
            return RESULT.OK;
        }

        /// <summary>Position in milliseconds.</summary>
        public RESULT setTimelinePosition(int position)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            record.TimelineSeconds = position / 1000f;
            return RESULT.OK;
        }

        /// <summary>Position in milliseconds.</summary>
        public RESULT getTimelinePosition(out int position)
        {
            position = 0;
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            position = (int)(record.TimelineSeconds * 1000f);
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            record.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            attributes = default;
            if (!Live) return RESULT.ERR_INVALID_HANDLE;
            attributes = record.Attributes;
            return RESULT.OK;
        }
    }

    internal sealed class BusRecord
    {
        internal float Volume = 1f;
    }

    /// <summary>Handle to a mixer bus; RuntimeManager.GetBus gives the same record for the same path.</summary>
    public struct Bus
    {
        internal BusRecord record;

        internal Bus(BusRecord record)
        {
            this.record = record;
        }

        public RESULT setVolume(float volume)
        {
            if (record == null) return RESULT.ERR_INVALID_HANDLE;
            record.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = 0f;
            if (record == null) return RESULT.ERR_INVALID_HANDLE;
            volume = record.Volume;
            return RESULT.OK;
        }
    }
}
