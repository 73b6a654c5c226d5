// Stand-in for Unity's UnityEngine.Playables.PlayableBehaviour, written for this project from its
// callers in src/.
using System;

namespace UnityEngine.Playables
{
    /// <summary>The script side of a ScriptPlayable; the director's graph calls these as it runs.</summary>
    [Serializable]
    public abstract class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }

        public virtual void OnGraphStop(Playable playable) { }

        public virtual void OnPlayableCreate(Playable playable) { }

        public virtual void OnPlayableDestroy(Playable playable) { }

        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }

        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }

        public virtual void PrepareFrame(Playable playable, FrameData info) { }

        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }
}
