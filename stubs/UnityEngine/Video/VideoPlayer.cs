// Stand-in for the Unity engine's UnityEngine.Video (VideoPlayer, VideoClip), written for this
// project from its callers in src/.
// Nothing is decoded: a player prepares on the frame after Play (raising prepareCompleted), then its
// clock advances with unscaled frame time and raises loopPointReached at the clip's end.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        /// <summary>For the host: a clip of that length in seconds.</summary>
        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }

        public double length { get; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private static readonly List<VideoPlayer> Players = new List<VideoPlayer>();

        [SerializeField] private VideoClip _clip;
        [SerializeField] private string _url = "";
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private bool _isLooping;
        private bool _prepared;
        private bool _preparing;
        private bool _playWhenPrepared;

        static VideoPlayer()
        {
            Host.BeforeUpdate += Tick;
            Host.ResetHooks += () => Players.Clear();
        }

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoClip clip { get => _clip; set => _clip = value; }
        public string url { get => _url; set => _url = value; }
        public bool isLooping { get => _isLooping; set => _isLooping = value; }
        public bool isPlaying { get; private set; }

        /// <summary>The playback position in seconds.</summary>
        public double time { get; set; }

        /// <summary>
        /// In this stub clockTime is simply time. Unity's clockTime is the separate clock the
        /// player schedules its samples by.
        /// </summary>
        public double clockTime => time;

        private bool HasSource => _clip != null || !string.IsNullOrEmpty(_url);

        public void Play()
        {
            if (!isEnabledNow) return;
            if (_prepared) isPlaying = true;
            else
            {
                _preparing = true;
                _playWhenPrepared = true;
            }
        }

        public void Pause()
        {
            isPlaying = false;
            _playWhenPrepared = false;
        }

        /// <summary>Stops and rewinds; the player must prepare again.</summary>
        public void Stop()
        {
            isPlaying = false;
            _prepared = false;
            _preparing = false;
            _playWhenPrepared = false;
            time = 0d;
        }

        internal override void OnEnabled()
        {
            Players.Add(this);
            if (_playOnAwake) Play();
        }

        internal override void OnDisabled()
        {
            Players.Remove(this);
            Stop();
        }

        private static void Tick()
        {
            foreach (VideoPlayer player in Players.ToList())
                if (!player.destroyed && player.isEnabledNow) player.Advance();
        }

        private void Advance()
        {
            if (_preparing && HasSource)
            {
                _preparing = false;
                _prepared = true;
                if (_playWhenPrepared)
                {
                    _playWhenPrepared = false;
                    isPlaying = true;
                }
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!isPlaying || _clip == null) return;
            time += Time.unscaledDeltaTime;
            if (time < _clip.length) return;
            if (_isLooping) time -= _clip.length;
            else
            {
                time = _clip.length;
                isPlaying = false;
            }
            loopPointReached?.Invoke(this);
        }
    }
}
