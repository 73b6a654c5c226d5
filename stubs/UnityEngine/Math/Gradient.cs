// Stand-in for the Unity engine's UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (maths), written for this project from its callers in src/.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Colour and alpha keys blended linearly; outside the keys the end keys hold.
    // A new gradient runs from opaque white to opaque white, as in Unity.
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set
            {
                GradientColorKey[] copy = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
                m_ColorKeys = copy;
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set
            {
                GradientAlphaKey[] copy = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
                m_AlphaKeys = copy;
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Always blends between keys; Unity's Gradient also has a fixed mode that steps from key
        /// to key, which this stub does not model.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color result = EvaluateColor(time);
            result.a = EvaluateAlpha(time);
            return result;
        }

        private Color EvaluateColor(float time)
        {
            GradientColorKey[] keys = m_ColorKeys;
            if (keys.Length == 0)
            {
                return Color.white;
            }
            if (time <= keys[0].time)
            {
                return keys[0].color;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return Color.Lerp(keys[i - 1].color, keys[i].color, t);
                }
            }
            return keys[keys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            GradientAlphaKey[] keys = m_AlphaKeys;
            if (keys.Length == 0)
            {
                return 1f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].alpha;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float t = span > 0f ? (time - keys[i - 1].time) / span : 1f;
                    return Mathf.Lerp(keys[i - 1].alpha, keys[i].alpha, t);
                }
            }
            return keys[keys.Length - 1].alpha;
        }
    }
}
