using UnityEngine;

/// <summary>
/// Turns this object by a random quarter turn about its up axis on Awake, so tiles built from the
/// same prefab don't all look alike. A square tile still lines up with the grid after the turn.
/// </summary>
public class RandomRotation : MonoBehaviour
{
    private void Awake()
    {
        transform.localRotation *= Quaternion.Euler(0f, 90f * Random.Range(0, 4), 0f);
    }
}
