// Stand-in for Unity UI's UnityEngine.UI.Selectable and Navigation, written for this project from its
// callers in src/. Interactability takes the CanvasGroups above into account; selection goes through
// EventSystem.current. Transitions (tints, sprite swaps, animations) are not drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode _mode;
        [SerializeField] private Selectable _selectOnUp;
        [SerializeField] private Selectable _selectOnDown;
        [SerializeField] private Selectable _selectOnLeft;
        [SerializeField] private Selectable _selectOnRight;

        public Mode mode { get => _mode; set => _mode = value; }
        public Selectable selectOnUp { get => _selectOnUp; set => _selectOnUp = value; }
        public Selectable selectOnDown { get => _selectOnDown; set => _selectOnDown = value; }
        public Selectable selectOnLeft { get => _selectOnLeft; set => _selectOnLeft = value; }
        public Selectable selectOnRight { get => _selectOnRight; set => _selectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { _mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private Navigation _navigation = Navigation.defaultNavigation;
        [SerializeField] private bool _interactable = true;

        public Navigation navigation
        {
            get => _navigation;
            set => _navigation = value;
        }

        /// <summary>Turning it off while selected clears the selection, as Unity does.</summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value) return;
                _interactable = value;
                EventSystem system = EventSystem.current;
                if (!_interactable && system != null && system.currentSelectedGameObject == gameObject)
                    system.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable itself and allowed by every CanvasGroup above it.</summary>
        public virtual bool IsInteractable() => _interactable && CanvasGroup.AllowsInteraction(gameObject);

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting) return;
            system.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }
    }
}
