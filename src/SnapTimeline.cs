/*
 * A timeline marker type with no data of its own; only its type sets it apart.
 */
using UnityEngine.Timeline;

public class SnapTimeline : Marker
{

}
