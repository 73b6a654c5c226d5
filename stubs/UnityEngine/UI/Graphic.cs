// Stand-in for Unity UI's UnityEngine.UI.Graphic, MaskableGraphic, Image, Text and GraphicRaycaster,
// written for this project from its callers in src/. Nothing is drawn: colour, sprite and material are
// recorded; raycastTarget takes part in EventSystem.RaycastAll on canvases with a GraphicRaycaster.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;

        [SerializeField] private Material _material;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _raycastTarget = true;

        static Graphic()
        {
            Host.ResetHooks += () => _defaultGraphicMaterial = null;
        }

        /// <summary>The material shared by every graphic that has none of its own.</summary>
        internal static Material defaultGraphicMaterial
            => _defaultGraphicMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        internal Material defaultMaterial => defaultGraphicMaterial;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        public virtual bool raycastTarget
        {
            get => _raycastTarget;
            set => _raycastTarget = value;
        }

        /// <summary>The graphic's own material, or the shared default when none is set.</summary>
        public virtual Material material
        {
            get => _material != null ? _material : defaultMaterial;
            set => _material = value;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";

        public virtual string text
        {
            get => _text;
            set => _text = value ?? "";
        }
    }

    /// <summary>Lets EventSystem.RaycastAll hit the graphics of the canvas it is on.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
