// Stand-in for the Unity engine's UnityEngine.CanvasGroup, written for this project from its callers in
// src/. Alpha is only recorded (nothing is drawn); interactable and blocksRaycasts gate Selectable
// interaction and EventSystem raycasts below the group.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;
        [SerializeField] private bool _ignoreParentGroups;

        /// <summary>Clamped to 0..1, as Unity does.</summary>
        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        public bool blocksRaycasts
        {
            get => _blocksRaycasts;
            set => _blocksRaycasts = value;
        }

        /// <summary>Whether the enabled groups on the object and its parents allow interaction.</summary>
        internal static bool AllowsInteraction(GameObject go) => Allows(go, g => g._interactable);

        /// <summary>Whether the enabled groups on the object and its parents let raycasts hit it.</summary>
        internal static bool AllowsRaycasts(GameObject go) => Allows(go, g => g._blocksRaycasts);

        private static bool Allows(GameObject go, System.Func<CanvasGroup, bool> flag)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.isActiveAndEnabled) continue;
                    if (!flag(group)) return false;
                    if (group._ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }
    }
}
