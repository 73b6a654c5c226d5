/*
 * Every frame, in edit mode and play mode, sizes a RectTransform to a SpriteRenderer's size plus
 * offset and centres it. With the default offset, a size of (20, 10) gives (15, 5).
 */
using UnityEngine;

[ExecuteAlways]
public class FitTextTransformIntoPanel : MonoBehaviour
{
    public RectTransform rectTransform;
    public SpriteRenderer rendererToMatch;

    public Vector2 offset = Vector2.one * -5f;
    // Update is called once per frame
    void Update()
    {
        if (rectTransform == null || rendererToMatch == null)
        {
            return;
        }

        rectTransform.sizeDelta = rendererToMatch.size + offset;
        rectTransform.anchoredPosition = Vector2.zero;
    }
}
