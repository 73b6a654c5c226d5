// Stand-in for Unity UI's UnityEngine.EventSystems.EventSystem and BaseInputModule, written for this
// project from its callers in src/. Selection sends ISelectHandler/IDeselectHandler; the first enabled
// input module on the EventSystem's object is activated in Update (selecting firstSelectedGameObject
// when nothing is selected) and processed each frame; RaycastAll hits the raycast-target graphics of
// canvases that carry a GraphicRaycaster.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();

        [SerializeField] private GameObject _firstSelected;
        private GameObject _currentSelected;
        private bool _selectionGuard;
        private BaseInputModule _currentInputModule;
        private BaseEventData _dummyData;

        static EventSystem()
        {
            Host.ResetHooks += Systems.Clear;
        }

        /// <summary>The first enabled EventSystem, or null while none is enabled.</summary>
        public static EventSystem current => Systems.Count > 0 ? Systems[0] : null;

        public GameObject firstSelectedGameObject
        {
            get => _firstSelected;
            set => _firstSelected = value;
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        internal bool alreadySelecting => _selectionGuard;

        private BaseEventData baseEventDataCache => _dummyData ??= new BaseEventData(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selectionGuard = true;
            try
            {
                if (selected == _currentSelected) return;
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
                _currentSelected = selected;
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                _selectionGuard = false;
            }
        }

        /// <summary>Every raycast-target graphic under the screen position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<RaycastResult>();
            foreach (Canvas canvas in Canvas.EnabledCanvases)
            {
                GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
                if (raycaster == null || !raycaster.isActiveAndEnabled) continue;
                Camera cam = canvas.EventCamera;
                Canvas root = canvas.RootCanvas;
                List<Graphic> drawOrder = root.GetComponentsInChildren<Graphic>().ToList();
                foreach (Graphic graphic in canvas.GetComponentsInChildren<Graphic>())
                {
                    if (graphic.GetComponentInParent<Canvas>() != canvas) continue;
                    if (!graphic.raycastTarget || !graphic.isActiveAndEnabled) continue;
                    if (!RectTransformUtility.RectangleContainsScreenPoint((RectTransform)graphic.transform, eventData.position, cam)) continue;
                    if (!CanvasGroup.AllowsRaycasts(graphic.gameObject)) continue;
                    hits.Add(new RaycastResult
                    {
                        gameObject = graphic.gameObject,
                        sortingOrder = root.sortingOrder,
                        depth = drawOrder.IndexOf(graphic)
                    });
                }
            }
            // Hits are ordered only by their root canvas's sortingOrder and then by draw order,
            // unlike Unity, which also weighs raycaster priority, sorting layer and distance.
            raycastResults.AddRange(hits.OrderByDescending(h => h.sortingOrder).ThenByDescending(h => h.depth));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (_currentInputModule != null)
            {
                _currentInputModule.DeactivateModule();
                _currentInputModule = null;
            }
            Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            if (_currentInputModule == null || !_currentInputModule.ShouldActivateModule())
            {
                // Unlike Unity, modules that are not active get no per-frame tick here; this only
                // switches and processes the active module.
                BaseInputModule next = GetComponents<BaseInputModule>().FirstOrDefault(m => m.ShouldActivateModule());
                if (next != _currentInputModule)
                {
                    _currentInputModule?.DeactivateModule();
                    _currentInputModule = next;
                    next?.ActivateModule();
                }
            }
            _currentInputModule?.Process();
        }
    }

    /// <summary>Base of input modules: activated and processed by the EventSystem on the same object.</summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public virtual bool ShouldActivateModule() => isActiveAndEnabled;

        /// <summary>Selects the current selection again, or the EventSystem's first selected object.</summary>
        public virtual void ActivateModule()
        {
            // Unity's BaseInputModule.ActivateModule has an empty body; this stub's base reselects
            // the current or first object, which Unity leaves to its derived modules.
            EventSystem system = eventSystem;
            if (system == null) return;
            GameObject toSelect = system.currentSelectedGameObject;
            if (toSelect == null) toSelect = system.firstSelectedGameObject;
            system.SetSelectedGameObject(toSelect);
        }

        public virtual void DeactivateModule() { }

        /// <summary>Called once a frame while this is the EventSystem's active module.</summary>
        public virtual void Process() { }
    }
}
