/*
 * Turns the main camera toward the average position of the selected characters' tiles. After a
 * half-second delay at start, it caches the camera and the camera's view centre on the ground
 * plane. Then, if continuousLookAtCharacters is set, each frame it looks at a point eased from the
 * current view centre toward the midpoint. LookAtCharacters eases the view toward the midpoint
 * over a set duration. It also scales the orthographic size or field of view by zoomAmount, and
 * ends exactly on both targets.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class CameraLookAtCharacter : MonoBehaviour
{
    public bool continuousLookAtCharacters;
    [Min(0.1f)]
    public float continuousLookAtCharactersLerpSpeed = 1f;

    [Space]
    [Range(0f, 1f)]
    public float zoomAmount = 1f;
    
    public System.Collections.Generic.List<AttachToTile.CharacterToAttachTo> charactersToLookAt;
    
    private Camera _camera;
    private Transform _cameraTransform;
    private Vector3 _originalCameraTarget;
    private bool _initialized = false;

    private IEnumerator Start()
    {
        // Update does nothing until this delay ends and _initialized is set.
        yield return new WaitForSeconds(0.5f);
        _camera = Camera.main;
        _cameraTransform = _camera.transform;
        _originalCameraTarget = GetCameraCentreOnPlane();
        _initialized = true;
    }
    
    void Update()
    {
        if (continuousLookAtCharacters && _initialized)
        {
            var midpoint = GetCharacterMidpoint();
            // The blend factor is frame time divided by speed. At 60 fps and speed 1, each frame
            // moves about 1/60 of the way from the current centre toward the midpoint, so the view
            // closes in gradually.
            var position = Vector3.Lerp(GetCameraCentreOnPlane(), midpoint, Time.deltaTime / continuousLookAtCharactersLerpSpeed);
            _cameraTransform.LookAt(position);
        }
    }
    
    private IEnumerator LookAtCharacters(float duration)
    {
        var midpoint = GetCharacterMidpoint();
        var cameraStartPoint = GetCameraCentreOnPlane();

        // The zoom value is orthographicSize or fieldOfView, depending on projection. For example,
        // size 5 with zoomAmount 0.8 ends at 4.
        var initialCameraZoom = _camera.orthographic ? _camera.orthographicSize : _camera.fieldOfView;
        var targetCameraZoom = initialCameraZoom * zoomAmount;
        
        float time = 0;
        
        while (time < duration)
        {
            time += Time.deltaTime;
            // t can exceed 1 on the last frame. Vector3.Lerp and Mathf.Lerp clamp it, and the code
            // after the loop sets the exact end values.
            var t = time / duration;

            var position = Vector3.Lerp(cameraStartPoint, midpoint, t);
            _cameraTransform.LookAt(position);

            var zoom = Mathf.Lerp(initialCameraZoom, targetCameraZoom, t);
            if (_camera.orthographic)
            {
                _camera.orthographicSize = zoom;
            }
            else
            {
                _camera.fieldOfView = zoom;
            }
            
            yield return new WaitForEndOfFrame();
        }

        _cameraTransform.LookAt(midpoint);

        if (_camera.orthographic)
        {
            _camera.orthographicSize = targetCameraZoom;
        }
        else
        {
            _camera.fieldOfView = targetCameraZoom;
        }
    }
    
    private Vector3 GetCameraCentreOnPlane()
    {
        // Ray through the centre of the screen, intersected with the horizontal plane at y = 0.
        var rayFromCenterCameraPoint = _camera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));

        var plane = new Plane(Vector3.up, Vector3.zero);
        // If the ray is parallel to the plane or points away from it, Raycast gives a zero or
        // negative distance, so the returned point is not on the plane.
        plane.Raycast(rayFromCenterCameraPoint, out var distanceToPlane);

        return rayFromCenterCameraPoint.GetPoint(distanceToPlane);
    }

    private Vector3 GetCharacterMidpoint()
    {
        // Characters without a runtime tile are left out of the sum and the count. With none found,
        // the camera keeps its current centre.
        var characterTiles = charactersToLookAt
            .Select(character =>
                character switch
                {
                    AttachToTile.CharacterToAttachTo.PlayerCharacter =>
                        PlayerCharacterManager.Instance.playerCharacter.runtimeTileReference,
                    AttachToTile.CharacterToAttachTo.PlayerReflection =>
                        PlayerCharacterManager.Instance.reflectionCharacter.runtimeTileReference,
                    AttachToTile.CharacterToAttachTo.Tove =>
                        PlayerCharacterManager.Instance.tove.runtimeTileReference,
                    AttachToTile.CharacterToAttachTo.Bruna =>
                        PlayerCharacterManager.Instance.bruna.runtimeTileReference,
                    AttachToTile.CharacterToAttachTo.Exupery =>
                        PlayerCharacterManager.Instance.exupery.runtimeTileReference,
                    AttachToTile.CharacterToAttachTo.Sendak =>
                        PlayerCharacterManager.Instance.sendak.runtimeTileReference,
                    AttachToTile.CharacterToAttachTo.Lindgren =>
                        PlayerCharacterManager.Instance.lindgren.runtimeTileReference,
                    AttachToTile.CharacterToAttachTo.Tomi =>
                        PlayerCharacterManager.Instance.tomi.runtimeTileReference,
                    _ =>
                        (Tile) null,
                }
            )
            .Where(characterTile => characterTile != null)
            .ToList();
        if (characterTiles.Count == 0) return GetCameraCentreOnPlane();
        // Sum of the tile positions divided by the count. Tiles at (0,0,0) and (2,0,4) give
        // (1,0,2).
        return characterTiles
            .Aggregate(
                Vector3.zero,
                (current, characterTile) =>
                    current + characterTile.tileTransform.position
                ) / characterTiles.Count;
    }
}
