/*
 * Declares an empty component with no fields or behaviour, usable only as a marker on a
 * GameObject.
 */
using UnityEngine;

public class InteractableIndicator : MonoBehaviour {
}
