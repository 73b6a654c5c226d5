using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On Awake, either spawns one randomly chosen prefab as a child at this transform's pose or
/// destroys its own game object.
/// </summary>
public class InstantiateRandomPrefab : MonoBehaviour
{
    [Range(0, 1)]
    public float chanceOfSpawning = 0.333f;
    public List<GameObject> prefabs = new List<GameObject>();
    
    private void Awake()
    {
        // A chance above 0.99 always spawns, without relying on the random roll.
        if (Random.Range(0f, 1f) <= chanceOfSpawning || chanceOfSpawning > 0.99f)
        {
            var objectToInstantiate = prefabs[Random.Range(0, prefabs.Count)];
            var trans = transform;
            
            Instantiate(objectToInstantiate, trans.position, trans.rotation, trans);
        }
        else Destroy(gameObject);
    }
}
