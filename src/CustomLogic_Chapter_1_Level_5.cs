using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mirror pickup: the camera turns from the level centre toward the player and mirror while zooming
/// and blending palettes, then turns back.
/// </summary>
public class CustomLogic_Chapter_1_Level_5 : MonoBehaviour
{
    public Vector2Int mirrorCoords;

    [Range(0f,1f)]
    public float lerpValue;

    public Camera camera;

    public LerpColorPalettes_Timeline lerpColorPalettes;

    public float lookAtVerticalOffset = 0.5f;
    public float zoomTime = 3.0f;
    [Space]
    public float targetFov;

    [Space]
    public ParticleSystem sparkle;

    private float _startFov;
    
    private Tile _mirrorTile;
    private PlayerTile _playerTile;

    // Cam Transform caching
    private Transform _cameraTransform;
    private Vector3 _levelCentre;
    private SetMinimumCameraSize _setMinimumCameraSizeComponent;
    
    private IEnumerator Start()
    {
        // Player and tiles are resolved only after 0.1 s. A sequence started earlier runs without
        // them, and StopAllCoroutines would also cancel this Start.
        yield return new WaitForSeconds(0.1f);
        
        _playerTile = PlayerCharacterManager.Instance.playerCharacter.runtimeTileReference;

        _mirrorTile = TileManager.Instance.GetTileAtGridPosition(mirrorCoords);

        _cameraTransform = camera.transform;

        _setMinimumCameraSizeComponent = camera.GetComponent<SetMinimumCameraSize>();

        // Centre of the grid at a fixed height. A 10 by 8 grid gives (5, 0.25, 4).
        _levelCentre = new Vector3(TileManager.Instance.gridSize.x / 2.0f, 0.25f, TileManager.Instance.gridSize.y / 2.0f);
    }

    [ContextMenu("Do Zoom")]
    public void DoMirrorPickupSequence()
    {
        sparkle.Play();
        // Starting or ending cancels whichever sequence is running, so each one can interrupt the
        // other.
        StopAllCoroutines();
        StartCoroutine(MirrorPickupSequence());
    }

    [ContextMenu("End Zoom")]
    public void EndMirrorPickupSequence()
    {
        sparkle.Stop();
        StopAllCoroutines();
        StartCoroutine(FinishMirrorPickupSequence());
    }

    private IEnumerator MirrorPickupSequence()
    {
        // First we have to turn off the component that sets the min camera size.
        _setMinimumCameraSizeComponent.enabled = false;
        
        // Also need to make sure that nothing can be interacted with and also the outline tracking thing needs to be turned off.
        InteractableInterfaceSystem.Instance.updateInterfaceUIElements = false;

        PlayerCharacterManager.Instance.playerCharacter.face.SetEmotion("Scared");
        PlayerCharacterManager.Instance.reflectionCharacter.face.SetEmotion("Scared");

        // Finish restores this size. If it runs without a prior zoom, the size goes back to 0.
        _startFov = camera.orthographicSize;
        bool setHappy = false;

        float time = 0.0f;
        while (time < zoomTime)
        {
            // Time advances before it is used, so the last step can exceed 1. Values are snapped
            // to the exact end state after the loop.
            time += Time.deltaTime;
            float timeAlpha = time / zoomTime;
            LerpCameraLookAt(timeAlpha);
            // DRIVE ALL CAMERA CHANGES FROM THESE ABOVE TIMES, DON'T DRIVE THEM SEPERATELY
            camera.orthographicSize = Mathf.Lerp(_startFov, targetFov, timeAlpha);
            lerpColorPalettes.serializedTime = timeAlpha;
            
            // Faces switch once, past 85%. With a zoomTime of 3 that is after 2.55 s.
            if (timeAlpha > 0.85f && !setHappy) {
                PlayerCharacterManager.Instance.playerCharacter.face.SetEmotion("Happy");
                PlayerCharacterManager.Instance.reflectionCharacter.face.SetEmotion("Happy");
                setHappy = true;
            }
            
            yield return new WaitForEndOfFrame();
        }

        lerpColorPalettes.serializedTime = 1.0f;
        LerpCameraLookAt(1.0f);
        camera.orthographicSize = targetFov;

        InteractableInterfaceSystem.Instance.updateInterfaceUIElements = true;
    }

    private IEnumerator FinishMirrorPickupSequence()
    {
        // Starts from the current size, so it can take over mid-zoom.
        float currFov = camera.orthographicSize;
        float time = 0.0f;
        // The return takes a third of zoomTime: 3 s becomes 1 s.
        while(time < zoomTime / 3.0f)
        {
            time += Time.deltaTime;
            float timeAlpha = time / (zoomTime / 3.0f);
            LerpCameraLookAt(1.0f - timeAlpha);
            camera.orthographicSize = Mathf.Lerp(currFov, _startFov, timeAlpha);
            yield return new WaitForEndOfFrame();
        }

        LerpCameraLookAt(0.0f);
        camera.orthographicSize = _startFov;   // this scripts needs to be happy with this being reset, the dynamic zoom script
        _setMinimumCameraSizeComponent.enabled = true;
        // An interrupted zoom never got to turn the interface updates back on.
        InteractableInterfaceSystem.Instance.updateInterfaceUIElements = true;

        // And if that wasn't enough, we also need to turn on input.
        InputManager.Instance.AllowInteract = true;
    }

    /// <summary>
    /// At 0 the camera looks at the level centre. At 1 it looks at the player–mirror midpoint
    /// raised to lookAtVerticalOffset. Player (2,0,2) and mirror (4,0,2) give (3, 0.5, 2).
    /// </summary>
    private void LerpCameraLookAt(float time)
    {
        // Calculate the lerp vector.
        // I have exposed a value "lookAtVerticalOffset" which allows me to specify how how high in the air the camera looks
        // this is important because the effect of the zoom and tilt will depend on the height.

        Vector3 averagePos = Vector3.Lerp(_playerTile.tileTransform.position, _mirrorTile.tileTransform.position, 0.5f);
        averagePos.y = lookAtVerticalOffset;
        Vector3 lerpVec = Vector3.Lerp(_levelCentre, averagePos, time);

        _cameraTransform.LookAt(lerpVec, Vector3.up);
    }
}
