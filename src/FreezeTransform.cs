/*
 * Every frame, resets each enabled part of the transform: world rotation to identity, local
 * position to zero and local scale to one.
 */
using UnityEngine;

public class FreezeTransform : MonoBehaviour
{
    public bool rotation = true;
    public bool position = true;
    public bool scale = true;

    void Update()
    {
        if (rotation)
        {
            transform.rotation = Quaternion.identity;
        }

        if (position)
        {
            transform.localPosition = Vector3.zero;
        }

        if (scale)
        {
            transform.localScale = Vector3.one;
        }
    }
}
