/*
 * Holds references to four directional objects for each of two arrow variants, plus an
 * obstacleTurnsRight flag. It has no behaviour of its own.
 */
using UnityEngine;

public class ObstacleVisualiser : MonoBehaviour
{
    [Header("left arrow")]
    public GameObject Left;
    [Header("left arrow")]
    public GameObject Right;
    [Header("left arrow")]
    public GameObject Front;
    [Header("left arrow")]
    public GameObject Back;

    [Header("right arrow")]
    public GameObject Left_turnRight;
    [Header("right arrow")]
    public GameObject Right_turnRight;
    [Header("right arrow")]
    public GameObject Front_turnRight;
    [Header("right arrow")]
    public GameObject Back_turnRight;

    public bool obstacleTurnsRight;
}
