/*
 * Eases a panel Transform toward one of three stored layouts: start, middle and end. Each layout
 * holds a local position, Euler rotation, scale and sprite size. A TMP text is faded in or out
 * depending on whether the current layout shows text. Awake snaps the panel to start, and Update
 * then eases toward the current state's layout every frame. SetPanelState picks the target by a
 * lowercase name. RetrieveParametersFromTransform copies the panel's current pose into a named
 * state.
 */
using TMPro;
using UnityEngine;

public class PanelParameters : MonoBehaviour
{
    /// <summary>
    /// SetPanelState and RetrieveParametersFromTransform match the literal strings "start",
    /// "middle" and "end", not these enum values.
    /// </summary>
    public enum PanelState
    {
        start,
        middle,
        end
    }

    public Transform panel;
    public PanelState panelState;

    [Header("Start")]
    public Vector3 startPosition;
    public Vector3 startRotation;
    public Vector3 startScale = Vector3.one;
    public Vector2 startSpriteSize = Vector2.one * 10f;
    public bool startDisplayText = false;
    
    [Header("Middle")]
    public Vector3 middlePosition;
    public Vector3 middleRotation;
    public Vector3 middleScale = Vector3.one;
    public Vector2 middleSpriteSize = Vector2.one * 10f;
    public bool middleDisplayText = true;
    
    [Header("End")]
    public Vector3 endPosition;
    public Vector3 endRotation;
    public Vector3 endScale = Vector3.one;
    public Vector2 endSpriteSize = Vector2.one * 10f;
    public bool endDisplayText = false;

    public TMP_Text textBox;
    
    /// <summary>
    /// Each frame lerps by deltaTime / 0.125, which is about 0.13 of the remaining gap at 60 frames
    /// per second. Text fades divide by half this value, so they run twice as fast.
    /// </summary>
    protected float _lerpSpeed = 0.125f;
    /// <summary>
    /// When the summed position, rotation, scale and size distance falls below this, the panel
    /// counts as arrived and its text may fade in.
    /// </summary>
    private float _targetLayoutThreshold = 0.5f;

    /// <summary>
    /// Taken from this GameObject, not from panel. When it is absent, sprite size is neither eased
    /// nor compared.
    /// </summary>
    private SpriteRenderer _spriteRenderer;

    /// <summary>
    /// Any other string leaves the state unchanged.
    /// </summary>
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
        _spriteRenderer = GetComponent<SpriteRenderer>();
        panelState = PanelState.start;
        // A t of 1 makes every Lerp land on its target, so the panel starts exactly at the start
        // layout.
        SetPanelParameters(1);
    }

    // Update is called once per frame
    void Update()
    {
        if (panel == null)
        {
            Debug.LogError("Please assign a Transform for the panel.", this.gameObject);
            return;
        }

        // Vector3.Lerp clamps t to 0..1, so a frame longer than 0.125 seconds snaps straight to
        // the target.
        SetPanelParameters(Time.deltaTime / _lerpSpeed);
    }

    public virtual void SetPanelParameters(float t)
    { 
        switch (panelState)
        {
            case PanelState.start:
                panel.localPosition = Vector3.Lerp(panel.localPosition, startPosition, t);
                panel.localEulerAngles = Vector3.Lerp(panel.localEulerAngles, startRotation, t);
                panel.localScale = Vector3.Lerp(panel.localScale, startScale, t);
                if (_spriteRenderer != null) _spriteRenderer.size = Vector2.Lerp(_spriteRenderer.size, startSpriteSize, t);
                break;
            case PanelState.middle:
                panel.localPosition = Vector3.Lerp(panel.localPosition, middlePosition, t);
                panel.localEulerAngles = Vector3.Lerp(panel.localEulerAngles, middleRotation, t);
                panel.localScale = Vector3.Lerp(panel.localScale, middleScale, t);
                if (_spriteRenderer != null) _spriteRenderer.size = Vector2.Lerp(_spriteRenderer.size, middleSpriteSize, t);
                break;
            case PanelState.end:
                panel.localPosition = Vector3.Lerp(panel.localPosition, endPosition, t);
                panel.localEulerAngles = Vector3.Lerp(panel.localEulerAngles, endRotation, t);
                panel.localScale = Vector3.Lerp(panel.localScale, endScale, t);
                if (_spriteRenderer != null) _spriteRenderer.size = Vector2.Lerp(_spriteRenderer.size, endSpriteSize, t);
                break;
        }

        // Runs after the move so the arrival test sees this frame's pose.
        HandlePanelText();
    }

    private void HandlePanelText()
    {
        if (textBox is null) return;

        // Starts hidden; the zeroed layout values are read only when displayText becomes true.
        bool displayText = false;
        Vector3 tmpLayoutPosition = Vector3.zero,
            tmpLayoutRotation = Vector3.zero,
            tmpLayoutScale = Vector3.zero;
        Vector2 tmpLayoutSpriteSize = Vector2.zero;
        switch (panelState)
        {
            case PanelState.start:
                if (startDisplayText)
                {
                    tmpLayoutPosition = startPosition;
                    tmpLayoutRotation = startRotation;
                    tmpLayoutScale = startScale;
                    tmpLayoutSpriteSize = startSpriteSize;
                    displayText = true;
                }
                break;
            case PanelState.middle:
                if (middleDisplayText)
                {
                    tmpLayoutPosition = middlePosition;
                    tmpLayoutRotation = middleRotation;
                    tmpLayoutScale = middleScale;
                    tmpLayoutSpriteSize = middleSpriteSize;
                    displayText = true;
                }
                break;
            case PanelState.end:
                if (endDisplayText)
                {
                    tmpLayoutPosition = endPosition;
                    tmpLayoutRotation = endRotation;
                    tmpLayoutScale = endScale;
                    tmpLayoutSpriteSize = endSpriteSize;
                    displayText = true;
                }
                break;
        }

        // Only fade the text in once the panel has stopped moving.
        if (displayText)
        {
            // While the panel is still travelling to a layout that shows text, alpha is left as it
            // is.
            if (IsPanelAtTargetLayout(tmpLayoutPosition, tmpLayoutRotation,tmpLayoutScale, tmpLayoutSpriteSize))
            {
                textBox.alpha = Mathf.Lerp(textBox.alpha, 1f, Time.deltaTime / (_lerpSpeed / 2f));
            }
        }
        else
        {
            // States that hide text fade it out at once, even while the panel is still moving.
            textBox.alpha = Mathf.Lerp(textBox.alpha, 0f, Time.deltaTime / (_lerpSpeed / 2f));
        }
    }

    private bool IsPanelAtTargetLayout(Vector3 targetPosition, Vector3 targetRotation, Vector3 targetScale, Vector2 targetSpriteSize)
    {
        bool retVal = false;

        float distance = 0;
        // Distance, degrees and scale all add into one number. For example, 0.2 off in position
        // plus 0.4 degrees off gives 0.6, which is not arrived.
        distance += Vector3.Distance(panel.localPosition, targetPosition);
        distance += Vector3.Distance(panel.localEulerAngles, targetRotation);
        // Scale is passed as Vector2, so only its x and y count toward the sum.
        distance += Vector2.Distance(panel.localScale, targetScale);

        if (_spriteRenderer != null)
        {
            distance += Vector3.Distance(_spriteRenderer.size, targetSpriteSize);
        }

        if (distance < _targetLayoutThreshold)
        {
            retVal = true;
        }
            
        return retVal;
    }

    public void RetrieveParametersFromTransform(string panelStateToAssignTo)
    {
        // Looked up afresh rather than read from _spriteRenderer, so this does not depend on Awake
        // having run.
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        
        // Uses the same keys as SetPanelState; any other string copies nothing.
        switch (panelStateToAssignTo)
        {
            case "start":
                startPosition = panel.localPosition;
                startRotation = panel.localEulerAngles;
                startScale = panel.localScale;

                if (spriteRenderer != null)
                {
                    startSpriteSize = spriteRenderer.size;
                }
                break;
            case "middle":
                middlePosition = panel.localPosition;
                middleRotation = panel.localEulerAngles;
                middleScale = panel.localScale;

                if (spriteRenderer != null)
                {
                    middleSpriteSize = spriteRenderer.size;
                }
                break;
            case "end":
                endPosition = panel.localPosition;
                endRotation = panel.localEulerAngles;
                endScale = panel.localScale;

                if (spriteRenderer != null)
                {
                    endSpriteSize = spriteRenderer.size;
                }
                break;
        }
    }
}
