/*
 * Sends 1 to the Trigger when the linked WiringNode reports it is powered, and 0 otherwise.
 */
using UnityEngine;

public class WiringNode_Output : Trigger {

    public WiringNode wiringNode;

    protected override void Init() {
        wiringNode.OnPowerStateChanged += OnPowerStateChanged;
        
        base.Init();
    }

    private void OnPowerStateChanged() {
        OnTriggerUpdateReceived(wiringNode.isPowered ? 1f : 0f);
    }
}
