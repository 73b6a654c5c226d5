/*
 * Fades out the renderers under tove's runtime tile over fadeOutDuration seconds, and separately
 * ends the level once that fade is done. FadeOutTove stores its coroutine in a field that
 * EndLevel's coroutine later yields on, so the two public methods share that handle.
 */
using System.Collections;
using UnityEngine;

public class CustomLogic_Chapter_16_Level_5 : MonoBehaviour
{
    public float fadeOutDuration = 6f;
    public LoadNextLevel loadNextLevel;

    private Coroutine _toveFadeOutCoroutine;

    public void FadeOutTove()
    {
        _toveFadeOutCoroutine = StartCoroutine(DoFadeOut());
    }

    public void EndLevel()
    {
        var coroutine = DoEndLevel();
        StartCoroutine(coroutine);
    }

    /// <summary>
    /// FadeOutTove must run before this. This waits for the fade that FadeOutTove started to
    /// finish, and only then locks input and loads the next level.
    /// </summary>
    private IEnumerator DoEndLevel()
    {
        // Yielding a Coroutine handle suspends this coroutine until the fade has finished.
        yield return _toveFadeOutCoroutine;
        
        InputManager.Instance.AllowInteract = false;
        SceneTransitionManager.Instance.SetFadeTime(3);
        loadNextLevel.FadeAndLoadNextLevel(false);
    }
    
    private IEnumerator DoFadeOut()
    {
        var time = 0f;
        var toveRenderers = PlayerCharacterManager.Instance.tove.runtimeTileReference.GetComponentsInChildren<Renderer>();
        foreach (var toveRenderer in toveRenderers) toveRenderer.material.SetFloat("_AlphaToCoverage", 0f);

        while (time < fadeOutDuration)
        {
            time += Time.deltaTime;
            var t = time / fadeOutDuration;
            // With fadeOutDuration 6, after 3 s t is 0.5 and _Alpha is 0.5.
            foreach (var toveRenderer in toveRenderers) toveRenderer.material.SetFloat("_Alpha", 1 - t);
            yield return new WaitForEndOfFrame();
        }

        // The last loop frame can push t past 1, so _Alpha is pinned to exactly 0 here.
        foreach (var toveRenderer in toveRenderers) toveRenderer.material.SetFloat("_Alpha", 0);
    }
}
