// Stand-in for the Unity engine's UnityEngine.GameObject (components, activation, tags, find),
// written for this project from its callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;
        internal bool dontDestroyOnLoad;
        internal Scene sceneOf;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, where setting a tag that is
        /// not defined in the Tags manager throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any value is stored as the layer here, unlike Unity, which logs an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneOf = SceneManager.GetActiveScene();
            Host.GameObjects.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.Attach(this);
            this.components.Add(transform);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        /// <summary>Makes a GameObject with no messages sent yet (used while cloning).</summary>
        internal GameObject(string name, Transform transform, bool activeSelf)
        {
            this.name = name;
            sceneOf = SceneManager.GetActiveScene();
            _activeSelf = activeSelf;
            Host.GameObjects.Add(this);
            this.transform = transform;
            transform.Attach(this);
            components.Add(transform);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public Scene scene => sceneOf;

        public bool activeSelf => _activeSelf;

        internal bool activeSelfRaw
        {
            set => _activeSelf = value;
        }

        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tagName) => tag == tagName;

        public void SetActive(bool value)
        {
            if (value == _activeSelf || destroyed) return;
            List<GameObject> subtree = Subtree().ToList();
            var before = subtree.ToDictionary(g => g, g => g.activeInHierarchy);
            _activeSelf = value;
            foreach (GameObject go in subtree)
            {
                bool now = go.activeInHierarchy;
                if (now == before[go]) continue;
                foreach (Component c in go.components.ToList()) c.ActiveChanged(now);
            }
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject go in child.gameObject.Subtree())
                    yield return go;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(RectTransform) == type && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.CopyFrom(transform);
                components[components.IndexOf(transform)] = rect;
                transform = rect;
                rect.Attach(this);
                return rect;
            }
            foreach (var require in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                foreach (Type needed in require.Types)
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var component = (Component)Activator.CreateInstance(type, true);
            SerializedData.FillNulls(component);
            component.Attach(this);
            components.Add(component);
            if (activeInHierarchy) component.ActiveChanged(true);
            return component;
        }

        internal void AddClonedComponent(Component component)
        {
            component.Attach(this);
            components.Add(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
            => Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components)
                .FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => Subtree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);

        /// <summary>
        /// A method missing on every component is passed over silently in this stub, unlike Unity,
        /// whose SendMessage by default requires a receiver and logs an error when none is found.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb) Messages.Call(mb, methodName, value);
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in Host.GameObjects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// A tag that is not defined simply matches nothing in this stub, here and through
        /// FindWithTag, unlike Unity, which throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Host.GameObjects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList())
                child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in components.ToList())
                c.DestroyFromGameObject(wasActive);
            Transform parent = transform.parent;
            transform.SetParentRaw(null);
            destroyed = true;
            Host.GameObjects.Remove(this);
            parent?.NotifyChildrenChanged();
        }
    }
}
