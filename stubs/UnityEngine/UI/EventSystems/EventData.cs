// Stand-in for Unity UI's event data (UnityEngine.EventSystems BaseEventData, PointerEventData,
// RaycastResult), written for this project from its callers in src/. The host fills them to drive
// drags and raycasts.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem) => _eventSystem = eventSystem;

        internal EventSystem eventSystem => _eventSystem;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>The pointer's position in screen pixels.</summary>
        public Vector2 position { get; set; }

        /// <summary>The pointer's movement since the last event, in screen pixels.</summary>
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public int sortingOrder;
        public int depth;
    }
}
