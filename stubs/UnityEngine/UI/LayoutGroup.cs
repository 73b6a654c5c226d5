// Stand-in for Unity UI's UnityEngine.UI.LayoutGroup and HorizontalLayoutGroup, written for this project
// from its callers in src/. Once a frame (and on Canvas.ForceUpdateCanvases) a horizontal group lines its
// active children up from the top-left corner inside its padding, each at its own size, spacing apart.
// Child sizing, expansion and other alignments are not modelled.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset _padding = new RectOffset();

        public RectOffset padding
        {
            get => _padding;
            set => _padding = value;
        }

        internal abstract void Layout();

        internal static void LayoutAll()
        {
            foreach (LayoutGroup group in Object.FindObjectsOfType<LayoutGroup>())
                if (group.isActiveAndEnabled) group.Layout();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float _spacing;

        public float spacing
        {
            get => _spacing;
            set => _spacing = value;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Layout()
        {
            float x = padding.left;
            foreach (RectTransform child in transform.Cast<Transform>().OfType<RectTransform>())
            {
                if (!child.gameObject.activeInHierarchy) continue;
                Vector2 size = child.rect.size;
                child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = size;
                Vector2 pivot = child.pivot;
                child.anchoredPosition = new Vector2(x + size.x * pivot.x, -padding.top - size.y * (1f - pivot.y));
                x += size.x + spacing;
            }
        }
    }
}
