/*
 * Shows a reflection of the player by driving one shader fade parameter on the face, legs and
 * cloth sprites, following the saved "Mirror" integer. After a short delay, Start fades in if that
 * value is 1 and subscribes to later save changes: a change to 0 fades out and a change to 1 fades
 * in. FadeIn and FadeOut stop any running fade before starting a new one, so only one fade writes
 * the materials at a time. Disabling the tile unsubscribes and snaps each material to the low end
 * of its range.
 */
using System.Collections;
using UnityEngine;

public class PlayerReflectionTile : Tile
{
    [Range(0f, 10f)]
    public float fadeInTime = 3f;
    [Range(0f, 1f)]
    public float maxFadeIn = 1f;
    [MinMaxSlider(0f, 1)]
    public Vector2 face_FadeRange, legs_FadeRange, cloth_FadeRange;

    public string fadeInShaderParam = "_FadeIn";

    public SpriteRenderer faceSpriteRenderer, clothSpriteRenderer, legsSpriteRenderer;
    public InstantiatePrefabFromLibrary clothPrefabInstantiator;

    public bool reflectionIsActive = true;

    [FMODUnity.EventRef]
    public string mirrorAppearSfx;
    [FMODUnity.EventRef]
    public string mirrorDisappearSfx;

    IEnumerator Start()
    {
        // No need for this animation to happen if the mirror is a ghost tile
        if (isGhostTile)
        {
            yield break;
        }

        // We need to wait for all other tiles to finish their start before we can animate
        // This guarantees that the tile animation will remain the moment we want it too
        yield return new WaitForSeconds(0.1f);

        // The cloth renderer is taken from the prefab instantiator's result, replacing any
        // inspector value.
        clothSpriteRenderer = clothPrefabInstantiator.instantiatedSpriteRenderer;

        SaveDataManager.Instance.OnIntChanged += OnSaveDataChange;

        // Any saved value other than 1 marks the reflection inactive without touching the shader
        // values.
        var hasMirror = SaveDataManager.Instance.CheckSavedInt("Mirror");
        if (hasMirror == 1)
        {
            FadeIn();
        }
        else
        {
            reflectionIsActive = false;
        }
    }

    protected void OnDisable()
    {
        // A ghost skips all of Start, so it has no fade, subscription or cloth renderer to reset.
        if (isGhostTile) return;

        this.StopAllCoroutines();

        SaveDataManager.Instance.OnIntChanged -= OnSaveDataChange;
        // Each material is reset to the x end of its range, the fully faded-out value.
        faceSpriteRenderer.material.SetFloat(fadeInShaderParam, face_FadeRange.x);
        legsSpriteRenderer.material.SetFloat(fadeInShaderParam, legs_FadeRange.x);
        clothSpriteRenderer.material.SetFloat(fadeInShaderParam, cloth_FadeRange.x);
    }

    /// <summary>
    /// Only the "Mirror" key matters; a null new value, or one other than 0 or 1, is ignored.
    /// </summary>
    void OnSaveDataChange(string dictKey, int? addedValue, int? prevValue)
    {
        if (dictKey != "Mirror") return;

        if (addedValue.HasValue)
        {
            switch (addedValue.Value)
            {
                // If mirror is disabled
                case 0:
                    FadeOut();
                    break;
                // If mirror is enabled
                case 1:
                    FadeIn();
                    break;
            }
        }
    }

    /// <summary>
    /// With fadeTime 3 and 0.5 s frames, t runs 1/6, 2/6 and so on up to 1. Fading out flips t, so
    /// the values move from each range's y end toward its x end. If fadeTime is 0, the loop is
    /// skipped and only the final values are set.
    /// </summary>
    IEnumerator FadeMirrorCharacter(bool fadeIn, float fadeTime, bool activeStateAfterFade)
    {
        var timer = 0f;

        while (timer < fadeTime)
        {
            timer += Time.deltaTime;
            var t = timer / fadeTime;
            if(!fadeIn) t = 1f - t;

            var val = Remap(t, 0f, 1f, face_FadeRange.x, face_FadeRange.y);
            faceSpriteRenderer.material.SetFloat(fadeInShaderParam, val);

            val = Remap(t, 0f, 1f, legs_FadeRange.x, legs_FadeRange.y);
            legsSpriteRenderer.material.SetFloat(fadeInShaderParam, val);

            val = Remap(t, 0f, 1f, cloth_FadeRange.x, cloth_FadeRange.y);
            clothSpriteRenderer.material.SetFloat(fadeInShaderParam, val);

            yield return new WaitForEndOfFrame();
        }
        // The last loop step can push t past 1, so the final values are set exactly on the range
        // ends.
        faceSpriteRenderer.material.SetFloat(fadeInShaderParam, fadeIn ? face_FadeRange.y : face_FadeRange.x);
        legsSpriteRenderer.material.SetFloat(fadeInShaderParam, fadeIn ? legs_FadeRange.y : legs_FadeRange.x);
        clothSpriteRenderer.material.SetFloat(fadeInShaderParam, fadeIn ? cloth_FadeRange.y : cloth_FadeRange.x);
        // The active flag only changes once the fade finishes; a fade that is stopped early leaves
        // it as it was.
        reflectionIsActive = activeStateAfterFade;
    }

    /// <summary>
    /// Linear remap; for example, 0.25 mapped from 0–1 into 0.2–1 gives 0.2 + 0.25 × 0.8 = 0.4.
    /// </summary>
    static float Remap(float value, float low1, float high1, float low2, float high2)
    {
        return low2 + (value - low1) * (high2 - low2) / (high1 - low1);
    }

    [ContextMenu("Fade In")]
    public void FadeIn()
    {
        // Stopping first keeps an earlier fade from writing the same materials alongside this one.
        this.StopAllCoroutines();

        FMODUnity.RuntimeManager.PlayOneShot(mirrorAppearSfx, transform.position);

        var co = FadeMirrorCharacter(true, fadeInTime, true);
        StartCoroutine(co);
    }

    [ContextMenu("Fade Out")]
    public void FadeOut()
    {
        this.StopAllCoroutines();

        FMODUnity.RuntimeManager.PlayOneShot(mirrorDisappearSfx, transform.position);

        // Fading out uses fadeInTime as its duration too.
        var co = FadeMirrorCharacter(false, fadeInTime, false);
        StartCoroutine(co);
    }
}
