/*
 * Builds a snowman from the player's saved face and clothing choices and plays or restores its
 * melt animation. It also swaps tove's normal visuals for hug visuals. Start waits half a second,
 * applies the sprites and caches tove's visuals. If the record is already triggered, it shows the
 * melt as finished and turns off the text prompt.
 */
using System.Collections;
using UnityEngine;

public class CustomLogic_Chapter_5_Level_4 : MonoBehaviour
{
    public SpriteRenderer snowmanFace;
    public SpriteRenderer snowmanBody;
    [Space]
    public CharacterCreationScriptableObject faceLibrary;
    public CharacterCreationPrefabsScriptableObject clothPrefabLibrary;
    [Space]
    public Animation meltAnimationComponent;
    public RecordDataValue recordDataValue;
    public Interactable textPromptInteractable;
    public Transform toveHugVisuals;

    private Transform _toveTileVisuals;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        
        SetFace();
        // Tove's visuals root is taken as the grandparent of the face transform. StartHugging and
        // StopHugging toggle it.
        _toveTileVisuals = PlayerCharacterManager.Instance.tove.face.transform.parent.parent;

        if (!recordDataValue.hasBeenTriggered) yield break;
        var clipName = meltAnimationComponent.clip.name;
        meltAnimationComponent.Play();
        // Playing the clip, then setting speed 0 and normalizedTime 1, holds it on its last frame.
        meltAnimationComponent[clipName].speed = 0f;
        meltAnimationComponent[clipName].normalizedTime = 1f;
        textPromptInteractable.isInteractable = false;
    }

    private void SetFace()
    {
        var happyIndex = faceLibrary.requiredTextureTypes.IndexOf("Idle Happy");

        // A missing saved value falls back to index 0, the first face and cloth entries.
        snowmanFace.sprite = faceLibrary
            .texturesList[SaveDataManager.Instance.CheckSavedInt("PLAYER_FACE") ?? default].sprites[happyIndex];

        var clothingPrefab = clothPrefabLibrary
            .prefabsList[SaveDataManager.Instance.CheckSavedInt("PLAYER_CLOTH") ?? default];

        snowmanBody.sprite = clothingPrefab.GetComponentInChildren<SpriteRenderer>().sprite;
    }

    [ContextMenu("Trigger Melt Animation")]
    public void PlayMeltAnimation()
    {
        meltAnimationComponent.Play();
        recordDataValue.AddValueToBlackboard(true);
    }

    public void StartHugging()
    {
        _toveTileVisuals.gameObject.SetActive(false);
        toveHugVisuals.gameObject.SetActive(true);
    }

    public void StopHugging()
    {
        _toveTileVisuals.gameObject.SetActive(true);
        toveHugVisuals.gameObject.SetActive(false);
    }
}
