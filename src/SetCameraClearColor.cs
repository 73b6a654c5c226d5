/*
 * Gives the camera on this object its background color once, at Start, from the palette of the
 * first PostProcessing object found; the color is also kept in selectedColor. Before that it can
 * copy the main camera's lens setting so both cameras frame the scene alike.
 */
using UnityEngine;

public class SetCameraClearColor : MonoBehaviour
{
    public enum ColorToRetrieve
    {
        cyan,
        magenta,
        yellow,
        cameraClearColor,
        background
    }

    public bool matchMainCameraSettings = true;
    public ColorToRetrieve colorToRetrieve;
    [HideInInspector]
    public Color selectedColor;

    private void Start()
    {
        Camera thisCamera = GetComponent<Camera>();
        Camera mainCamera = Camera.main;
        if (matchMainCameraSettings)
        {
            MatchMainCamera(thisCamera, mainCamera);
        }
        PostProcessing postProcessing = FindObjectOfType(typeof(PostProcessing)) as PostProcessing;
        // The cameraClearColor option reads the palette's FrameColor, not a value from any camera.
        switch (colorToRetrieve)
        {
            case ColorToRetrieve.cyan:
                selectedColor = postProcessing.colorPalette.CyanColor;
                break;
            case ColorToRetrieve.magenta:
                selectedColor = postProcessing.colorPalette.MagentaColor;
                break;
            case ColorToRetrieve.yellow:
                selectedColor = postProcessing.colorPalette.YellowColor;
                break;
            case ColorToRetrieve.cameraClearColor:
                selectedColor = postProcessing.colorPalette.FrameColor;
                break;
            case ColorToRetrieve.background:
                selectedColor = postProcessing.colorPalette.BackgroundColor;
                break;
        }
        thisCamera.backgroundColor = selectedColor;
    }

    /// <summary>
    /// Copies one lens value, picked by the main camera's projection: orthographicSize for an
    /// orthographic main camera, fieldOfView otherwise. This camera's own projection mode is left
    /// as it is.
    /// </summary>
    private void MatchMainCamera(Camera thisCamera, Camera camToMatch)
    {
        if (camToMatch.orthographic)
        {
            thisCamera.orthographicSize = camToMatch.orthographicSize;
        }
        else
        {
            thisCamera.fieldOfView = camToMatch.fieldOfView;
        }
    }
}
