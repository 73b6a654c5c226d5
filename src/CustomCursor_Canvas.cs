/*
 * Draws a software mouse cursor as a UI Image on its parent canvas and hides the system cursor
 * while the "Relative Position Cursor" control scheme is active. Start claims the static instance
 * and hooks UpdateCursorPosition to Canvas.preWillRenderCanvases. Each frame, just before canvases
 * render, the image is moved to the pointer, spun by the distance moved and given the up or down
 * sprite. HideCursor and ShowCursor share two flags: hiding locks the system cursor, and showing
 * first warps the pointer onto the selected tile before the image may reappear.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CustomCursor_Canvas : MonoBehaviour
{
    public static CustomCursor_Canvas Instance;

    public Sprite onCursorDownSprite;
    public Sprite onCursorUpSprite;

    private Image _image;
    private RectTransform _rectTransform;
    private Vector3 _prevPosition;
    private Vector3 _lineRendererPositionOffset;
    private bool _hideCursor;
    private bool _drawClickCursor;
    /// <summary>
    /// Starts true, so a ShowCursor call with no prior HideCursor clears the hide flag at once
    /// instead of warping.
    /// </summary>
    private bool _hasWarpedCursor = true;

    private Camera _mainCamera;
    private Canvas _canvas;
    private RectTransform _canvasRectTransform;

    private bool _initialized;

    [FormerlySerializedAs("hideDefaultCursor")]
    public bool hideDefaultCursorInEditor = true;

    public float cursorDepth = 10;

    private void Start()
    {
        // With no mouse, or when an instance already exists, the image is switched off and
        // _initialized stays false, so OnEnable and OnDisable never touch the render event for
        // this copy.
        if (Mouse.current == null || Instance != null)
        {
            GetComponent<Image>().enabled = false;
            return;
        }

        Instance = this;

        _mainCamera = Camera.main;

        _image = GetComponent<Image>();
        _rectTransform = GetComponent<RectTransform>();

        _canvas = GetComponentInParent<Canvas>();
        _canvasRectTransform = _canvas.GetComponent<RectTransform>();

        if (LineRendererManager.Instance != null)
        {
            _lineRendererPositionOffset = LineRendererManager.Instance.positionOffset;
        }

        SetCursorPosition(Mouse.current.position.ReadValue());

        Canvas.preWillRenderCanvases += UpdateCursorPosition;

        _initialized = true;
    }

    private void OnEnable()
    {
        // Start subscribes the first time; this subscribes again after a disable.
        if (_initialized) Canvas.preWillRenderCanvases += UpdateCursorPosition;
    }

    private void OnDisable()
    {
        if (_initialized) Canvas.preWillRenderCanvases -= UpdateCursorPosition;
    }

    private void UpdateCursorPosition()
    {
        // With no input manager the cursor is always drawn; with one, any other control scheme
        // hides the image and skips the rest.
        if (InputManager.Instance != null && InputManager.Instance.playerInput.currentControlScheme !=
            "Relative Position Cursor")
        {
            if (_image.enabled)
            {
                _image.enabled = false;
            }

            return;
        }

        if (!_image.enabled)
        {
            _image.enabled = true;
        }

        var mouseClicked = Mouse.current.leftButton.isPressed;

        var mousePosition = mouseClicked ? HandleClick() : HandleIdle();

        // The change is in screen pixels and later turns the image one degree per pixel, e.g. a
        // 30-pixel move spins it 30 degrees.
        var positionChange = mousePosition - _prevPosition;

        SetCursorPosition(mousePosition);

        SetCursorSprite(mouseClicked);

        //Rotation time
        _rectTransform.Rotate(0, 0, positionChange.magnitude);

        _prevPosition = mousePosition;
        Cursor.visible = false;
    }

    private void SetCursorSprite(bool mouseClicked)
    {
        _image.enabled = !_hideCursor;

        if (mouseClicked)
        {
            // _drawClickCursor is set only by HandleClick and never cleared in this class, so
            // every press shows the down sprite; releasing always restores the up sprite.
            if (_drawClickCursor)
            {
                _image.sprite = onCursorDownSprite;
            }
        }
        else
        {
            _image.sprite = onCursorUpSprite;
        }
    }

    private Vector3 HandleClick()
    {
        _drawClickCursor = true;
        return Mouse.current.position.ReadValue();
    }

    private static Vector3 HandleIdle()
    {
        return Mouse.current.position.ReadValue();
    }

    private void SetCursorPosition(Vector2 position)
    {
        // Overlay canvases need a null camera for this conversion; other render modes use the main
        // camera cached in Start.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRectTransform,
            position,
            _canvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : _mainCamera,
            out var canvasPosition);

        _rectTransform.anchoredPosition = canvasPosition;

        _rectTransform.SetDepth(cursorDepth);
    }

    public void HideCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        _hasWarpedCursor = false;
        _hideCursor = true;
    }
    
    public void ShowCursor()
    {
        // The call that warps returns without clearing _hideCursor, so a further ShowCursor is
        // needed to show the image. With no selected tile the warp does nothing and the flag stays
        // false, so later calls retry it.
        if (!_hasWarpedCursor)
        {
            WarpCursor();
            return;
        }

        _hideCursor = false;
    }

    private void WarpCursor()
    {
        if (TileSelector.Instance == null || TileSelector.Instance.selectedTile == null) return;
        
        var nextCurPos = TileSelector.Instance.selectedTile.tileTransform.position;

        var cursorPos = _mainCamera.WorldToScreenPoint(nextCurPos);
        Mouse.current.WarpCursorPosition(cursorPos);
        
        Cursor.lockState = CursorLockMode.None;

        _hasWarpedCursor = true;
    }
}
