// Stand-in for Unity UI's UnityEngine.UI.Shadow and Outline mesh effects, written for this project from
// its callers in src/. The effect colour is recorded only; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        [SerializeField] private Color _effectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get => _effectColor;
            set => _effectColor = value;
        }
    }

    public class Outline : Shadow
    {
    }
}
