// Stand-in for Unity UI's UnityEngine.UI.CanvasScaler, written for this project from its callers in
// src/. Its canvas takes the scale factor it computes each frame: 1 at constant pixel size, or from the screen size
// against the reference resolution (blending width and height logarithmically by matchWidthOrHeight).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        [SerializeField] private ScaleMode _uiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private Vector2 _referenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float _matchWidthOrHeight;

        public Vector2 referenceResolution { get => _referenceResolution; set => _referenceResolution = value; }
        public float matchWidthOrHeight { get => _matchWidthOrHeight; set => _matchWidthOrHeight = value; }

        internal float ComputeScaleFactor()
        {
            if (_uiScaleMode == ScaleMode.ConstantPixelSize) return 1f;
            float logWidth = System.MathF.Log(Screen.width / _referenceResolution.x, 2f);
            float logHeight = System.MathF.Log(Screen.height / _referenceResolution.y, 2f);
            float logScale = Mathf.Lerp(logWidth, logHeight, _matchWidthOrHeight);
            return Mathf.Pow(2f, logScale);
        }
    }
}
