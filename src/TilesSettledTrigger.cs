/*
 * Relays TileManager's settled-state event to UnityEvents assigned in the inspector. A true value
 * fires the settled events and false fires the moving ones.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TilesSettledTrigger : MonoBehaviour
{
    public UnityEvent eventsToFireOnTilesSettled;
    public UnityEvent eventsToFireOnTilesMoving;

    private IEnumerator Start()
    {
        // Subscribes only after 0.1 seconds, so state changes before then are not relayed.
        yield return new WaitForSeconds(0.1f);
    
        TileManager.Instance.CheckTilesAreSettled += OnTilesSettledChanged;
    }

    private void OnDestroy()
    {
        TileManager.Instance.CheckTilesAreSettled -= OnTilesSettledChanged;
    }

    private void OnTilesSettledChanged(bool settled)
    {
        if (settled)
        {
            eventsToFireOnTilesSettled.Invoke();
        }
        else
        {
            eventsToFireOnTilesMoving.Invoke();
        }
    }
}
