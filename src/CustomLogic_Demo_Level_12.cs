/*
 * Plays the level's closing sequence. LevelEnd turns off interaction and the tile selector, plays
 * the attached Animation and waits for its clip length, then swaps the windy Sendak object for the
 * sad one. After 1.5 s it starts a 3 s fade using fadeMaterial as the pinhole material. It loads
 * the first multi-door override's level 3.5 s later, half a second after the fade ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomLogic_Demo_Level_12 : MonoBehaviour
{
    
    public Material fadeMaterial;
    
    [Space]
    public GameObject windySendak;
    public GameObject sadSendak;
    
    private Animation _animation;
    
    void Start()
    {
        _animation = GetComponent<Animation>();
    }

    public void LevelEnd()
    {
        StartCoroutine(LevelEndSequence());
    }

    private IEnumerator LevelEndSequence()
    {
        InputManager.Instance.AllowInteract = false;
        TileSelector.Instance.DisplayTileSelectorVisual(false);
        
        _animation.Play();
        yield return new WaitForSeconds(_animation.clip.length);
        windySendak.SetActive(false);
        sadSendak.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        SceneTransitionManager.Instance.SetFadeTime(3f);
        SceneTransitionManager.Instance.PinholeMaterial = fadeMaterial;
        SceneTransitionManager.Instance.ToggleFade(false);
        yield return new WaitForSeconds(3.5f);
        
        LevelManager.Instance.LoadScene(SetupEndOfLevelConditions.Instance.multiDoorsOverride[0].levelToLoad, true);
    }
}
