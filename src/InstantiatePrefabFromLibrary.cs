/*
 * On Awake, instantiates one prefab from the library, picked by the int saved under
 * saveDataString, with null falling back to index 0. It parents the prefab under the override or
 * this transform and resets its local pose. Optionally, it resets the scale and swaps the material
 * on every child renderer.
 */
using UnityEngine;

public class InstantiatePrefabFromLibrary : MonoBehaviour
{
    public CharacterCreationPrefabsScriptableObject prefabLibrary;
    public string saveDataString = "PLAYER_CLOTH";
    [Space]
    public Transform parentTransformOverride;
    public bool scaleWithParent = true;
    [Space]
    public Material replacementMaterial;

    public SpriteRenderer instantiatedSpriteRenderer;
    
    private void Awake()
    {
        InstantiatePrefab();
    }

    private void InstantiatePrefab()
    {
        GameObject newObject = Instantiate(GetPrefabFromList(), parentTransformOverride ? parentTransformOverride : transform);
        newObject.transform.localPosition = Vector3.zero;
        newObject.transform.localRotation = Quaternion.identity;

        if (scaleWithParent)
        {
            // A local scale of one makes the instance follow the parent's scale.
            newObject.transform.localScale = Vector3.one;
        }

        if (replacementMaterial == null)
        {
            return;
        }

        foreach (var r in newObject.GetComponentsInChildren<Renderer>())
        {
            r.material = replacementMaterial;
        }

        instantiatedSpriteRenderer = newObject.GetComponent<SpriteRenderer>();
    }

    private GameObject GetPrefabFromList()
    {
        var index = SaveDataManager.Instance.CheckSavedInt(saveDataString);
        return prefabLibrary.prefabsList[index ?? 0];
    }
}
