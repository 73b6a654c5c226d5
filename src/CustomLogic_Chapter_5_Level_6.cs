/*
 * Zooms the orthographic camera in on the point between tove and the tile at brunaCoords, and back
 * out again. ChangePalette stops the snow particles and forces the colour palette to its target.
 * Start caches the camera and its SetMinimumCameraSize component, then, after a short delay, the
 * tiles and the level centre. Each zoom method stops any running zoom first. Zoom out returns to
 * the size that the last zoom in captured, so zoom in has to run before it.
 */
using System.Collections;
using UnityEngine;

public class CustomLogic_Chapter_5_Level_6 : MonoBehaviour
{
    public Vector2Int brunaCoords;
    public new Camera camera;
    /// <summary>
    /// The ranges keep both durations at least 0.1 when set in the inspector, so the time /
    /// duration divisions below stay finite for those values.
    /// </summary>
    [Range(0.1f, 6f)]
    public float cameraZoomInTime;
    [Range(0.1f, 6f)]
    public float cameraZoomOutTime;
    public float zoomedOrthoSize = 3.4f;
    public float lookAtVerticalOffset = 0.5f;
    [Space]
    public ParticleSystem bigSnowParticles;
    public ParticleSystem smallSnowParticles;
    [Space]
    public LerpColorPalettes_Timeline lerpColorPalettes;

    private PlayerTile _toveTile;
    private Tile _brunaTile;
    private Vector3 _levelCentre;
    private Transform _cameraTransform;
    private float _initialOrthoSize;
    private SetMinimumCameraSize _setMinimumCameraSizeComponent;

    private IEnumerator Start()
    {
        _cameraTransform = camera.transform;
        _setMinimumCameraSizeComponent = _cameraTransform.GetComponent<SetMinimumCameraSize>();
        yield return new WaitForSeconds(0.1f);
        _toveTile = PlayerCharacterManager.Instance.tove.runtimeTileReference;
        _brunaTile = TileManager.Instance.GetTileAtGridPosition(brunaCoords);
        _levelCentre = new Vector3(TileManager.Instance.gridSize.x / 2f, 0.25f, TileManager.Instance.gridSize.y / 2f);
    }

    [ContextMenu("Start Camera Zoom")]
    public void StartCameraZoom()
    {
        StopAllCoroutines();
        StartCoroutine(CameraZoomIn());
    }

    public void ChangePalette()
    {
        smallSnowParticles.Stop();
        bigSnowParticles.Stop();
        lerpColorPalettes.SetSerializedTime(1); // force colour palettes to target
    }

    private IEnumerator CameraZoomIn()
    {
        // SetMinimumCameraSize is turned off while this coroutine sets the size each frame, and
        // turned back on once the final size is in place. CameraZoomOut does the same.
        _setMinimumCameraSizeComponent.enabled = false;
        _initialOrthoSize = camera.orthographicSize;
        float time = 0;
        while (time < cameraZoomInTime)
        {
            time += Time.deltaTime;
            var t = time / cameraZoomInTime;
            LerpCameraLookAt(t);
            // Example: going from 5 to 3.4 over 2 s gives a size of 4.2 after 1 s.
            camera.orthographicSize = Mathf.Lerp(_initialOrthoSize, zoomedOrthoSize, t);
            yield return new WaitForEndOfFrame();
        }

        LerpCameraLookAt(1);
        camera.orthographicSize = zoomedOrthoSize;
        _setMinimumCameraSizeComponent.enabled = true;
    }

    [ContextMenu("End Camera Zoom")]
    public void EndCameraZoom()
    {
        StopAllCoroutines();
        StartCoroutine(CameraZoomOut());
    }

    private IEnumerator CameraZoomOut()
    {
        _setMinimumCameraSizeComponent.enabled = false;
        var currentOrthoSize = camera.orthographicSize;
        float time = 0;
        while (time < cameraZoomOutTime)
        {
            time += Time.deltaTime;
            var t = time / cameraZoomOutTime;
            // The aim runs back from the midpoint to the level centre as t rises, while the size
            // returns to _initialOrthoSize from wherever it currently is.
            LerpCameraLookAt(1 - t);
            camera.orthographicSize = Mathf.Lerp(currentOrthoSize, _initialOrthoSize, t);
            yield return new WaitForEndOfFrame();
        }

        LerpCameraLookAt(0);
        camera.orthographicSize = _initialOrthoSize;
        _setMinimumCameraSizeComponent.enabled = true;
    }

    private void LerpCameraLookAt(float time)
    {
        var tovePos = _toveTile.tileTransform.position;
        var brunaPos = _brunaTile.tileTransform.position;
        var targetPos = Vector3.Lerp(tovePos, brunaPos, 0.5f);
        targetPos.y = lookAtVerticalOffset;
        
        var lookPos = Vector3.Lerp(_levelCentre, targetPos, time);

        _cameraTransform.LookAt(lookPos, Vector3.up);
    }
}
