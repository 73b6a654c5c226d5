/*
 * Tile that caches its required Listener component before running the base enable logic.
 */
using UnityEngine;

[RequireComponent(typeof(Listener))]
public class ListenerTile : Tile
{
    [HideInInspector]
    public Listener listener;

    protected override void OnEnable()
    {
        listener = GetComponent<Listener>();
        base.OnEnable();
    }
}
