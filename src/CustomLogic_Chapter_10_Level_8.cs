/*
 * Drives camera look-at moves and a fade-out for a scene with Tove, Sendak and Exupery. Start
 * caches the main camera and, 0.2 s later, each character's runtime tile. Each look-at trigger
 * stops the coroutine held in _cameraLookAtCoroutine and starts a new one. That coroutine
 * unparents the camera and turns its gaze from a point 10 units ahead toward the averaged position
 * of the chosen characters, at a fixed height. The fade trigger lowers the alpha of every sprite
 * material under Exupery's tile over six seconds. Both routines need Initialize to have run first.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomLogic_Chapter_10_Level_8 : MonoBehaviour
{
    /// <summary>
    /// Property IDs are computed once per class. They save string lookups on each SetFloat call.
    /// </summary>
    private static readonly int Alpha = Shader.PropertyToID("_Alpha");
    private static readonly int AlphaToCoverage = Shader.PropertyToID("_AlphaToCoverage");

    /// <summary>
    /// This replaces the averaged y rather than adding to it.
    /// </summary>
    [Range(0, 10)] public float lookAtVerticalOffset = 0.5f;
    [Range(0, 10)] public float lookAtCharactersTime = 1.5f;
    [Range(0, 10)] public float lookAtExuperyTime = 5f;
    [Range(0, 10)] public float lookAtToveSendakTime = 5;
    
    [Space]
    public Transform exuperyVisuals;

    private Tile _toveTile;
    private Tile _sendakTile;
    private Tile _exuperyTile;

    private Transform _cameraTransform;

    /// <summary>
    /// Keeping the handle lets a new look-at request stop the old one, so two coroutines never turn
    /// the camera at once.
    /// </summary>
    private IEnumerator _cameraLookAtCoroutine;
    
    void Start()
    {
        _cameraTransform = Camera.main.transform;
        // The character tile references are read only after this 0.2 s delay.
        Invoke(nameof(Initialize), 0.2f);
    }

    private void Initialize()
    {
        _toveTile = PlayerCharacterManager.Instance.tove.runtimeTileReference;
        _exuperyTile = PlayerCharacterManager.Instance.exupery.runtimeTileReference;
        _sendakTile = PlayerCharacterManager.Instance.sendak.runtimeTileReference;
    }

    [ContextMenu("Look at Characters")]
    public void DoLookAtCharacters()
    {
        if (_cameraLookAtCoroutine != null)
        {
            StopCoroutine(_cameraLookAtCoroutine);
        }

        _cameraLookAtCoroutine = LookAtCharacters(lookAtCharactersTime, true, true, true);
        StartCoroutine(_cameraLookAtCoroutine);
    }

    [ContextMenu("Look at Exupéry")]
    public void DoLookAtExupery()
    {
        if (_cameraLookAtCoroutine != null)
        {
            StopCoroutine(_cameraLookAtCoroutine);
        }

        _cameraLookAtCoroutine = LookAtCharacters(lookAtExuperyTime, false, false, true);
        StartCoroutine(_cameraLookAtCoroutine);
    }

    [ContextMenu("Look at Tove & Sendak")]
    public void DoLookAtToveAndSendak()
    {
        if (_cameraLookAtCoroutine != null)
        {
            StopCoroutine(_cameraLookAtCoroutine);
        }

        _cameraLookAtCoroutine = LookAtCharacters(lookAtToveSendakTime, true, true, false);
        StartCoroutine(_cameraLookAtCoroutine);
    }

    [ContextMenu("Fade out Exupery")]
    public void DoFadeOutExupery()
    {
        var enumerator = FadeOutExupery(6f);
        StartCoroutine(enumerator);
    }
    
    private IEnumerator FadeOutExupery(float duration)
    {
        // Renderer.material gives per-renderer instances, so the fade affects only these sprites
        // and not the shared material asset.
        var materialsToFade = _exuperyTile.gameObject.GetComponentsInChildren<SpriteRenderer>()
            .Select(spriteRenderer => spriteRenderer.material).ToList();
        
        float time = 0;
        while (time < duration)
        {
            var delta = time / duration;

            foreach (var material in materialsToFade)
            {
                // Alpha falls linearly. With the 6 s duration it is 0.5 at 3 s.
                material.SetFloat(Alpha, 1 - delta);
            }
            
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        // The loop ends with a delta just below 1, so alpha is set to exactly zero here.
        foreach (var material in materialsToFade)
        {
            material.SetFloat(Alpha, 0);
        }
    }

    private IEnumerator LookAtCharacters(float duration, bool lookAtTove, bool lookAtSendak, bool lookAtExupery)
    {
        // The camera stays unparented after the move, so it no longer follows its former parent.
        _cameraTransform.parent = null;
        // The starting gaze is stored as an offset and added to the camera's position on each
        // frame.
        var cameraStartDirection = _cameraTransform.forward * 10;
        
        float time = 0;
        while (time < duration)
        {
            LerpCameraLookAtCharacters(time / duration, cameraStartDirection, lookAtTove, lookAtSendak, lookAtExupery);
            
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        // Lock camera in place
        LerpCameraLookAtCharacters(1f, cameraStartDirection, lookAtTove, lookAtSendak, lookAtExupery);
    }

    private void LerpCameraLookAtCharacters(float time, Vector3 cameraStartDirection, bool lookAtTove, bool lookAtSendak, bool lookAtExupery)
    {
        var avgPosition = Vector3.zero;
        // The count is a float so the division gives a true average. Each shown caller passes at
        // least one true flag.
        float nCharacters = 0;
        
        if (lookAtTove)
        {
            avgPosition += _toveTile.transform.position;
            nCharacters++;
        }
        
        if (lookAtSendak)
        {
            avgPosition += _sendakTile.transform.position;
            nCharacters++;
        }
        
        if (lookAtExupery)
        {
            avgPosition += _exuperyTile.transform.position;
            nCharacters++;
        }

        // Example: Tove at (2,0,4) and Sendak at (4,0,6) average to (3,0,5). The default offset
        // then makes it (3,0.5,5).
        avgPosition /= nCharacters;
        avgPosition.y = lookAtVerticalOffset;

        // Targets are re-averaged every frame, so moving characters are followed. At time 0 the
        // camera looks straight ahead; at 1 it looks at the average.
        var lookAtPosition = Vector3.Lerp(_cameraTransform.position + cameraStartDirection, avgPosition, time);
        _cameraTransform.LookAt(lookAtPosition, Vector3.up);
    }
}
