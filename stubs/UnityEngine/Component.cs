// Stand-in for the Unity engine's UnityEngine.Component, Behaviour and MonoBehaviour (messages,
// Invoke, coroutines), written for this project from its callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject _gameObject;
        internal bool awoken;

        internal virtual void Attach(GameObject go) => _gameObject = go;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public override string name
        {
            get => _gameObject != null ? _gameObject.name : base.name;
            set
            {
                if (_gameObject != null) _gameObject.name = value;
                else base.name = value;
            }
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tagName) => gameObject.CompareTag(tagName);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);

        internal void AwakeOnce()
        {
            if (awoken) return;
            awoken = true;
            OnAwake();
        }

        internal virtual void OnAwake() { }

        /// <summary>Awake (once) when the hierarchy becomes active; Behaviour adds OnEnable/OnDisable.</summary>
        internal virtual void ActiveChanged(bool active)
        {
            if (active) AwakeOnce();
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject, unlike Unity, which
            // refuses to destroy a Transform and logs an error instead.
            if (this is Transform)
            {
                gameObject.DestroyNow();
                return;
            }
            DestroyFromGameObject(gameObject.activeInHierarchy);
            gameObject.components.Remove(this);
        }

        internal virtual void DestroyFromGameObject(bool wasActive)
        {
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool isEnabledNow;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && awoken)
                {
                    if (value) EnableNow();
                    else DisableNow();
                }
            }
        }

        internal bool enabledRaw
        {
            set => _enabled = value;
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>Runs Awake (once) and OnEnable/OnDisable as the hierarchy's activity changes.</summary>
        internal override void ActiveChanged(bool active)
        {
            if (active)
            {
                AwakeOnce();
                if (destroyed || !gameObject.activeInHierarchy) return;
                if (_enabled) EnableNow();
            }
            else if (isEnabledNow) DisableNow();
        }

        internal void EnableNow()
        {
            if (isEnabledNow) return;
            isEnabledNow = true;
            OnEnabled();
        }

        internal void DisableNow()
        {
            if (!isEnabledNow) return;
            isEnabledNow = false;
            OnDisabled();
        }

        internal virtual void OnEnabled() { }

        internal virtual void OnDisabled() { }

        internal override void DestroyFromGameObject(bool wasActive)
        {
            if (isEnabledNow) DisableNow();
            OnDestroyed();
            destroyed = true;
        }

        internal virtual void OnDestroyed() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal override void OnAwake()
        {
            Host.Behaviours.Add(this);
            Messages.Call(this, "Awake");
        }

        internal override void OnEnabled() => Messages.Call(this, "OnEnable");

        internal override void OnDisabled()
        {
            Messages.Call(this, "OnDisable");
            if (!gameObject.activeInHierarchy) StopAllCoroutines();
        }

        internal override void OnDestroyed()
        {
            StopAllCoroutines();
            CancelInvoke();
            if (awoken) Messages.Call(this, "OnDestroy");
            Host.Behaviours.Remove(this);
        }

        internal void RunStart()
        {
            if (started) return;
            started = true;
            object result = Messages.Call(this, "Start");
            if (result is IEnumerator routine) StartCoroutine(routine);
        }

        public static void print(object message) => Debug.Log(message);

        // ---- Invoke ----

        public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Host.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => Host.Invokes.RemoveAll(i => i.Owner == this);

        public void CancelInvoke(string methodName) => Host.Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);

        public bool IsInvoking() => Host.Invokes.Any(i => i.Owner == this);

        public bool IsInvoking(string methodName) => Host.Invokes.Any(i => i.Owner == this && i.Method == methodName);

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            // No activity check is made, so a coroutine starts even when the GameObject is
            // inactive, whereas Unity logs an error and starts none in that case.
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            Host.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = (IEnumerator)Messages.Call(this, methodName, value, true);
            Coroutine coroutine = StartCoroutine(routine);
            coroutine.methodName = methodName;
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.Where(c => c.Root == routine).ToList()) c.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.Where(c => c.methodName == methodName).ToList()) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList()) c.Stop();
        }
    }
}
