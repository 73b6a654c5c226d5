/*
 * Drives the camera and Bruna's look for a scripted scene. After a half-second delay Start caches
 * the character tiles and the camera's starting orthographic size, then runs a zoom that turns
 * toward the picture frame. A second zoom replaces the running one and frames Bruna with the
 * frame, switching her emotion partway through. Bruna's sprites fade in two stages, the second
 * continuing from wherever the first was stopped. Both zooms and the fades rely on values Start
 * sets, and the second fade expects the first to have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomLogic_Chapter_7_Level_7 : MonoBehaviour
{
    public Camera camera;
    public Transform pictureFrame;
    private Tile _brunaTile;
    private Tile _toveTile;
    private float _initialOrthoSize;

    private IEnumerator _currentlyExecutingCoroutine;
    
    [Space, Range(0.1f, 1f)]
    public float pictureFrameTargetOrthoSizePercent = 1f;
    public float pictureFrameZoomDuration = 6f; 
    
    [Space, Range(0.1f, 1f)]
    public float brunaAndPictureFrameTargetOrthoSizePercent = 1f;
    public float brunaAndPictureFrameZoomDuration = 6f;

    [Space]
    public float fadeOutDuration = 6f;
    private float _brunaFadeOutAmount;
    private IEnumerator _fadeOutBrunaCoroutine;
    
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        
        _brunaTile = PlayerCharacterManager.Instance.bruna.runtimeTileReference;
        _toveTile = PlayerCharacterManager.Instance.tove.runtimeTileReference;

        _initialOrthoSize = camera.orthographicSize;

        _currentlyExecutingCoroutine = LookAtFrame(pictureFrameZoomDuration, pictureFrameTargetOrthoSizePercent);
        StartCoroutine(_currentlyExecutingCoroutine);
    }
    
    private IEnumerator LookAtFrame(float zoomDuration, float targetOrthoSizePercent)
    {
        var cameraTransform = camera.transform;

        // The gaze starts at a point 10 units ahead of the camera and slides toward the target
        // each frame, so the turn begins from the current view without a jump.
        var cameraStartDir = cameraTransform.position + cameraTransform.forward * 10;
        
        // For example, an initial size of 5 and a percent of 0.6 give a target of 3.
        var targetOrthoSize = _initialOrthoSize * targetOrthoSizePercent;

        var time = 0f;
        while (time < zoomDuration)
        {
            var percent = time / zoomDuration;
            camera.orthographicSize = Mathf.Lerp(_initialOrthoSize, targetOrthoSize, percent);
            var focusPoint = Vector3.Lerp(cameraStartDir, pictureFrame.position, percent);
            camera.transform.LookAt(focusPoint, Vector3.up);
            
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }
    
    [ContextMenu("Look at Bruna and Picture Frame")]
    public void LookAtBrunaAndPictureFrame()
    {
        StopCoroutine(_currentlyExecutingCoroutine);
        _currentlyExecutingCoroutine = LookAtBrunaAndFrame(brunaAndPictureFrameZoomDuration, brunaAndPictureFrameTargetOrthoSizePercent);
        StartCoroutine(_currentlyExecutingCoroutine);
    }
    
    private IEnumerator LookAtBrunaAndFrame(float zoomDuration, float targetOrthoSizePercent)
    {
        var cameraTransform = camera.transform;

        var cameraStartDir = cameraTransform.position + cameraTransform.forward * 10;
        
        // The zoom starts from the current size, so it continues from wherever the first zoom was
        // interrupted, while the target is still a share of the initial size.
        var startOrthoSize = camera.orthographicSize;
        var targetOrthoSize = _initialOrthoSize * targetOrthoSizePercent;

        var time = 0f;

        var changedBrunaExpression = false;
        while (time < zoomDuration)
        {
            var percent = time / zoomDuration;
            camera.orthographicSize = Mathf.Lerp(startOrthoSize, targetOrthoSize, percent);
            // The camera aims at the midpoint of Bruna's tile and the frame, raised by 0.5. It is
            // recomputed every frame, so it follows Bruna if her tile moves.
            var targetPos = (_brunaTile.tileTransform.position + pictureFrame.position) / 2;
            targetPos.y += 0.5f;
            var focusPoint = Vector3.Lerp(cameraStartDir, targetPos, percent);
            camera.transform.LookAt(focusPoint, Vector3.up);

            // This fires once, on the first frame after more than one second has passed.
            if (time > 1 && !changedBrunaExpression)
            {
                PlayerCharacterManager.Instance.SetEmotion_Bruna("Teary");
                changedBrunaExpression = true;
            }

            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }
    
    
    
    
    /// <summary>
    /// Cached property IDs spare a string lookup on every SetFloat call.
    /// </summary>
    private static readonly int Alpha = Shader.PropertyToID("_Alpha");
    private static readonly int AlphaToCoverage = Shader.PropertyToID("_AlphaToCoverage");
    
    [ContextMenu("Fade out Bruna 1")]
    public void FadeOutBruna_1()
    {
        // The first stage fades from fully opaque 1 down to 0.3.
        _fadeOutBrunaCoroutine = DoFadeOutBruna(fadeOutDuration, 1f, 0.3f);
        StartCoroutine(_fadeOutBrunaCoroutine);
    }

    [ContextMenu("Fade out Bruna 2")]
    public void FadeOutBruna_2()
    {
        // The first stage stops wherever it is, and the fade resumes from the last value it wrote
        // to _brunaFadeOutAmount, so the alpha does not jump.
        StopCoroutine(_fadeOutBrunaCoroutine);
        _fadeOutBrunaCoroutine = DoFadeOutBruna(fadeOutDuration, _brunaFadeOutAmount, 0f);
        StartCoroutine(_fadeOutBrunaCoroutine);
    }

    public List<Material> materialsToFade;

    private IEnumerator DoFadeOutBruna(float duration, float from, float to)
    {
        // Reading .material gives each renderer its own material instance, so only Bruna's sprites
        // change, inactive children included; the list is rebuilt on each fade.
        materialsToFade = _brunaTile.gameObject
            .GetComponentsInChildren<SpriteRenderer>(true)
            .Select(spriteRenderer => spriteRenderer.material)
            .ToList();

        foreach (var material in materialsToFade)
        {
            material.SetFloat(AlphaToCoverage, 0);
        }
        
        var time = 0f;
        while (time < duration)
        {
            var percent = time / duration;
            var amount = Mathf.Lerp(from, to, percent); 
            
            foreach (var material in materialsToFade)
            {
                material.SetFloat(Alpha, amount);
            }

            _brunaFadeOutAmount = amount;

            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        
        // The loop ends before percent reaches 1, so the final alpha is written here.
        foreach (var material in materialsToFade)
        {
            material.SetFloat(Alpha, to);
        }
    }
}
