// Stand-in for the Unity engine's UnityEngine.ScriptableObject, written for this project from its
// callers in src/.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Loaded();
            return instance;
        }

        internal override Object CloneAsset()
        {
            var copy = (ScriptableObject)base.CloneAsset();
            copy.Loaded();
            return copy;
        }

        /// <summary>Fills null serialized fields and sends Awake and OnEnable, as loading an asset does.</summary>
        private void Loaded()
        {
            SerializedData.FillNulls(this);
            Host.Assets.Add(this);
            foreach (string message in new[] { "Awake", "OnEnable" })
                GetType().GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }
}
