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
        SaveDataManager.Instance.OnIntChanged += TryDisplayNewItem;

        DisplayCurrentItems();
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
                IEnumerator addCoroutine = AddObject(itemPrefab);
                StartCoroutine(addCoroutine);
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
                IEnumerator addCoroutine = AddObject(matchedPrefab);
                StartCoroutine(addCoroutine);
            }
            else
            {
                // Otherwise, remove the object 
                IEnumerator removeCoroutine = RemoveObject(matchedPrefab);
                StartCoroutine(removeCoroutine);
            }        
        }
    }

    private IEnumerator AddObject(ItemPrefab itemPrefab)
    {
        var newObject = Instantiate(itemPrefab.prefab, transform);
        newObject.transform.localScale = Vector3.zero;
        // The newest item is placed first in the sibling order.
        newObject.transform.SetAsFirstSibling();
        float scale = 0;
        while (scale < 1)
        {
            // Scale grows by deltaTime / 0.064, reaching 1 after about 0.064 s, or roughly 4
            // frames at 60 fps. The last step can overshoot, so the scale is set to exactly one
            // afterwards.
            scale += Time.deltaTime / 0.064f;
            newObject.transform.localScale = Vector3.one * scale;
            yield return new WaitForEndOfFrame();
        }
        newObject.transform.localScale = Vector3.one;
        // The object joins the list only after growing, so a removal during those frames can't
        // pick it.
        itemPrefab.instantiatedPrefabs.Add(newObject);
    }

    private IEnumerator RemoveObject(ItemPrefab itemPrefab)
    {
        if (itemPrefab.instantiatedPrefabs.Count < 1)
        {
            yield break;
        }
        
        // The last finished object is taken. It leaves the list before shrinking, so a second
        // removal picks a different one.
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
