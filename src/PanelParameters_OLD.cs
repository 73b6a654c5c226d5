/*
 * Eases a RectTransform's edges between three states. Each edge field packs the states into one
 * Vector3: x for start, y for middle, z for end. Every frame the left, right, top and bottom
 * insets ease toward that state's value plus globalOffset, multiplied by the parent Canvas scale
 * factor. Depth eases toward its raw value.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelParameters_OLD : MonoBehaviour
{
    public enum PanelState
    {
        start,
        middle,
        end
    }

    public PanelState panelState;

    public RectTransform panel;
    public Vector3 left = Vector3.one * 100;
    public Vector3 right = Vector3.one * 100;
    public Vector3 top = Vector3.one * 100;
    public Vector3 bottom = Vector3.one * 100;
    public Vector3 depth = Vector3.zero;

    /// <summary>
    /// Added to all four edges before scaling, but never to depth.
    /// </summary>
    public float globalOffset = 0;

    protected float _lerpSpeed = 0.125f;
    private Canvas _parentCanvas;

    public void SetPanelState(string newPanelState) {
        switch (newPanelState) { 
            case "start":
                panelState = PanelState.start;
                break;
            case "middle":
                panelState = PanelState.middle;
                break;
            case "end":
                panelState = PanelState.end;
                break;
        }
    }

    void Awake()
    {
        panelState = PanelState.start;
        // A t of 1 snaps to start. This first call is also where the Canvas is looked up.
        SetPanelParameters(1);
    }

    // Update is called once per frame
    void Update()
    {
        if (panel == null)
        {
            Debug.LogError("Please assign a Rect Transform for the panel.", this.gameObject);
            return;
        }

        // Same ease as elsewhere: a fraction deltaTime / 0.125 of the remaining gap, and
        // Mathf.Lerp clamps it to 1 on long frames.
        SetPanelParameters(Time.deltaTime / _lerpSpeed);
    }

    public virtual void SetPanelParameters(float t)
    {
        // Found once from the panel's parents and then kept.
        if (_parentCanvas == null)
        {
            _parentCanvas = panel.GetComponentInParent<Canvas>();
        }
        float sf = _parentCanvas.scaleFactor;
        
        switch (panelState)
        {
            case PanelState.start:
                // Example: left.x 100, globalOffset 10 and a scale factor of 2 give a target inset
                // of 220.
                panel.SetLeft(Mathf.Lerp(panel.GetLeft(), (left.x + globalOffset) * sf, t));
                panel.SetRight(Mathf.Lerp(panel.GetRight(), (right.x + globalOffset) * sf, t));
                panel.SetTop(Mathf.Lerp(panel.GetTop(), (top.x + globalOffset) * sf, t));
                panel.SetBottom(Mathf.Lerp(panel.GetBottom(), (bottom.x + globalOffset) * sf, t));
                panel.SetDepth(Mathf.Lerp(panel.GetDepth(), depth.x, t));
                break;
            case PanelState.middle:
                panel.SetLeft(Mathf.Lerp(panel.GetLeft(), (left.y + globalOffset) * sf, t));
                panel.SetRight(Mathf.Lerp(panel.GetRight(), (right.y + globalOffset) * sf, t));
                panel.SetTop(Mathf.Lerp(panel.GetTop(), (top.y + globalOffset) * sf, t));
                panel.SetBottom(Mathf.Lerp(panel.GetBottom(), (bottom.y + globalOffset) * sf, t));
                panel.SetDepth(Mathf.Lerp(panel.GetDepth(), depth.y, t));
                break;
            case PanelState.end:
                panel.SetLeft(Mathf.Lerp(panel.GetLeft(), (left.z + globalOffset) * sf, t));
                panel.SetRight(Mathf.Lerp(panel.GetRight(), (right.z + globalOffset) * sf, t));
                panel.SetTop(Mathf.Lerp(panel.GetTop(), (top.z + globalOffset) * sf, t));
                panel.SetBottom(Mathf.Lerp(panel.GetBottom(), (bottom.z + globalOffset) * sf, t));
                panel.SetDepth(Mathf.Lerp(panel.GetDepth(), depth.z, t));
                break;
        }

        
    }
}
