/*
 * Component with no fields or methods; it adds no behavior of its own.
 */
using UnityEngine;

public class TilePhysicsCollider : MonoBehaviour
{
}
