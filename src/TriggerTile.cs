/*
 * Fetches its required Trigger component on enable, before the base tile setup runs.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(Trigger))]
public class TriggerTile : Tile
{
    public Trigger trigger;

    protected override void OnEnable()
    {
        trigger = GetComponent<Trigger>();
        base.OnEnable();
    }
}
