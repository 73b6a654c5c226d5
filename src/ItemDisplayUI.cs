using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows one instantiated prefab per saved item of each configured name, and follows later changes
/// to the saved ints.
/// </summary>
public class ItemDisplayUI : MonoBehaviour
{
    [Serializable]
    public class ItemPrefab
    {
        public string itemName;
        public GameObject prefab;
        [HideInInspector] public List<GameObject> instantiatedPrefabs;
    }

    public List<ItemPrefab> itemPrefabs = new List<ItemPrefab>();

    private void Start()
    {
        DisplayCurrentItems();
    }

    private void OnEnable()
    {
        SaveDataManager.Instance.OnIntChanged += TryDisplayNewItem;
    }

    private void OnDisable()
    {
        SaveDataManager.Instance.OnIntChanged -= TryDisplayNewItem;
    }

    private void DisplayCurrentItems()
    {
        foreach (var itemPrefab in itemPrefabs)
        {
            int? savedItemCount = SaveDataManager.Instance.CheckSavedInt(itemPrefab.itemName);
            // An item that was never saved shows nothing. A count of zero or less also spawns
            // nothing, because the loop doesn't run.
            if (savedItemCount == null) continue;
            
            // Instantiate the amount of total items in that count
            for (int i = 0; i < SaveDataManager.Instance.CheckSavedInt(itemPrefab.itemName); i++)
            {
                StartCoroutine(AddObject(itemPrefab));
            }
        }
    }

    private void TryDisplayNewItem(string itemType, int? addedValue, int? prevValue)
    {
        var matchedPrefab = itemPrefabs.FirstOrDefault(ip => ip.itemName == itemType);
        if (matchedPrefab != null)
        {
            // a prefab with the item type exists
            if (prevValue == null || prevValue + addedValue > prevValue)
            {
                // If this is adding another item, add an object
                StartCoroutine(AddObject(matchedPrefab));
            }
            else
            {
                // Otherwise, remove the object 
                StartCoroutine(RemoveObject(matchedPrefab));
            }        
        }
    }

    private IEnumerator AddObject(ItemPrefab itemPrefab)
    {
        var newObject = Instantiate(itemPrefab.prefab, transform);
        newObject.transform.localScale = Vector3.zero;
        // The newest item is placed first in the sibling order.
        newObject.transform.SetAsFirstSibling();
        // The object joins the list at once, so a removal during its growth can pick it. The growth
        // then stops and leaves the object to the removal.
        itemPrefab.instantiatedPrefabs.Add(newObject);
        float scale = 0;
        while (scale < 1)
        {
            // Scale grows by deltaTime / 0.064, reaching 1 after about 0.064 s, or roughly 4
            // frames at 60 fps. The last step can overshoot, so the scale is set to exactly one
            // afterwards.
            scale += Time.deltaTime / 0.064f;
            newObject.transform.localScale = Vector3.one * scale;
            yield return new WaitForEndOfFrame();
            if (!itemPrefab.instantiatedPrefabs.Contains(newObject)) yield break;
        }
        newObject.transform.localScale = Vector3.one;
    }

    private IEnumerator RemoveObject(ItemPrefab itemPrefab)
    {
        if (itemPrefab.instantiatedPrefabs.Count < 1)
        {
            yield break;
        }
        
        // The last object is taken, even one still growing. It leaves the list before shrinking,
        // so a second removal picks a different one.
        GameObject objectToRemove = itemPrefab.instantiatedPrefabs[itemPrefab.instantiatedPrefabs.Count - 1];
        itemPrefab.instantiatedPrefabs.Remove(objectToRemove);
        
        float scale = 1;
        while (scale > 0)
        {
            scale -= Time.deltaTime / 0.064f;
            objectToRemove.transform.localScale = Vector3.one * scale;
            yield return new WaitForEndOfFrame();
        }
        objectToRemove.transform.localScale = Vector3.zero;
        
        Destroy(objectToRemove);
    }
}
