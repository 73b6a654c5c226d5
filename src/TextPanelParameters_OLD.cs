/*
 * Adds a text box to an animated panel and fades its alpha according to the panel state. Each
 * SetPanelParameters call runs the base update first. If text is enabled for the current state,
 * alpha moves toward 1, but only once the panel's edges are near their targets; otherwise it moves
 * toward 0. Start, middle and end targets come from the x, y and z components of left, right, top
 * and bottom.
 */
using UnityEngine;
using TMPro;

public class TextPanelParameters_OLD : PanelParameters_OLD
{
    public TMP_Text textBox;
    public bool showTextStart;
    public bool showTextMiddle;
    public bool showTextEnd;

    public override void SetPanelParameters(float t)
    {
        base.SetPanelParameters(t);
        switch (panelState) 
        {
            case PanelState.start:                
                if (showTextStart)
                {
                    if (IsPanelAtTargetLayout(left.x, right.x, top.x, bottom.x))
                    {                        
                        // Moves alpha a fraction deltaTime / _lerpSpeed of the way to 1. With
                        // _lerpSpeed 0.5 at 60 fps that is about 0.033 per frame, and Mathf.Lerp
                        // clamps the fraction at 1.
                        textBox.alpha = Mathf.Lerp(textBox.alpha, 1, Time.deltaTime / _lerpSpeed);
                    }                    
                }
                else
                {
                    // Fade-out divides by _lerpSpeed squared. With 0.5 this gives 0.25, so the
                    // fade-out is twice as fast as the fade-in; with _lerpSpeed above 1 it is
                    // slower.
                    textBox.alpha = Mathf.Lerp(textBox.alpha, 0, Time.deltaTime / (_lerpSpeed * _lerpSpeed));
                }
                break;

            case PanelState.middle:
                if (showTextMiddle)
                {
                    if (IsPanelAtTargetLayout(left.y, right.y, top.y, bottom.y))
                    {                        
                        textBox.alpha = Mathf.Lerp(textBox.alpha, 1, Time.deltaTime / _lerpSpeed);
                    }
                }
                else
                {
                    textBox.alpha = Mathf.Lerp(textBox.alpha, 0, Time.deltaTime / (_lerpSpeed * _lerpSpeed));
                }
                break;

            case PanelState.end:
                if (showTextEnd)
                {
                    if (IsPanelAtTargetLayout(left.z, right.z, top.z, bottom.z))
                    {                        
                        textBox.alpha = Mathf.Lerp(textBox.alpha, 1, Time.deltaTime / _lerpSpeed);
                    }
                }                
                else
                {
                    textBox.alpha = Mathf.Lerp(textBox.alpha, 0, Time.deltaTime / (_lerpSpeed * _lerpSpeed));
                }
                break;
        }
    }

    public bool IsPanelAtTargetLayout(float targetLeft, float targetRight, float targetTop, float targetBottom)
    {
        bool atTarget = false;
        float differenceCounter = 0;

        // Absolute values are compared, so an edge at -10 against a target of 10 counts as
        // matching. The four differences are summed; for example 1 + 2 + 1 + 0.5 = 4.5, which is
        // under 5 and counts as at target.
        differenceCounter += Mathf.Abs(Mathf.Abs(panel.GetLeft()) - Mathf.Abs(targetLeft + globalOffset));
        differenceCounter += Mathf.Abs(Mathf.Abs(panel.GetRight()) - Mathf.Abs(targetRight + globalOffset));
        differenceCounter += Mathf.Abs(Mathf.Abs(panel.GetTop()) - Mathf.Abs(targetTop + globalOffset));
        differenceCounter += Mathf.Abs(Mathf.Abs(panel.GetBottom()) - Mathf.Abs(targetBottom + globalOffset));

        if (differenceCounter < 5)
        {
            atTarget = true;
        }

        return atTarget;
    }
}
