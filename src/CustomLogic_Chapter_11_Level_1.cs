/*
 * Sends the moon camera's output through a screen-sized render texture into the window sprite's
 * material, blocks input at start, and lets TriggerIntroText fire the prompt at textTileCoords
 * with input still blocked.
 */
using UnityEngine;

public class CustomLogic_Chapter_11_Level_1 : MonoBehaviour
{
    public Camera moonCamera;
    public SpriteRenderer windowSpriteRenderer;
    public Vector2Int textTileCoords;
    
    private RenderTexture _renderTexture;

    void Start()
    {
        // The size is taken once, with a 24-bit depth buffer.
        _renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
        moonCamera.targetTexture = _renderTexture;
        windowSpriteRenderer.material.SetTexture("_ScreenSpaceTex", _renderTexture);
        InputManager.Instance.AllowInteract = false;
    }

    public void TriggerIntroText()
    {
        InputManager.Instance.AllowInteract = false;
        TileManager.Instance.GetTileAtGridPosition(textTileCoords).GetComponent<TextPrompt>().TriggerEventsManually();
    }
}
