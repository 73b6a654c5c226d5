/*
 * Per-clip data for the panel-state timeline track: the panel state that the mixer applies while
 * this clip dominates.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class NarrativePanelControllerBehaviour : PlayableBehaviour
{
    public enum PanelState
    {
        Start,
        Middle,
        End,
    }
    public PanelState panelState = PanelState.Start;

    public override void OnPlayableCreate(Playable playable)
    {
    }
}
