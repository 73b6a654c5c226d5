// Stand-in for Unity UI's UnityEngine.EventSystems.UIBehaviour, written for this project from its
// callers in src/: the base of UI components, with overridable message methods.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void Start() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
