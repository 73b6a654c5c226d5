/*
 * At Start, sets the render queue of one material instance on this object's renderer.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
    public int materialIndex;
    public int newRenderQueue;

    private void Start()
    {
        GetComponent<Renderer>().materials[materialIndex].renderQueue = newRenderQueue;
    }
}
