/*
 * On each frame in which timeline time has moved, sets the bound PanelParameters to the panel
 * state of any clip weighted above 0.5. The call is skipped when the panel is already in that
 * state.
 */
using System;
using UnityEngine.Playables;

public class NarrativePanelControllerMixerBehaviour : PlayableBehaviour
{
    // NOTE: This function is called at runtime and edit time.  Keep that in mind when setting the values of properties.
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // A time change of at most 0.0001 counts as no movement, so a paused or held timeline does
        // not reapply states.
        if (Math.Abs(playable.GetPreviousTime() - playable.GetTime()) > 0.0001f)
        {
            if (playerData is not PanelParameters panelParameters)
            {
                return;
            }

            int inputCount = playable.GetInputCount ();
            for (int i = 0; i < inputCount; i++) {
                float inputWeight = playable.GetInputWeight (i);
                // Weights above one half mean the clip dominates, and at most one of two
                // crossfading clips can pass.
                if (inputWeight > 0.5f)
                {
                    var nextInputPlayable = (ScriptPlayable<NarrativePanelControllerBehaviour>)playable.GetInput(i);
                    var nextInput = nextInputPlayable.GetBehaviour();

                    switch (nextInput.panelState)
                    {
                        case NarrativePanelControllerBehaviour.PanelState.Start:
                            // Inside the switch, continue moves on to the next input rather than
                            // leaving the switch, so a state that already matches is not set
                            // again.
                            if (panelParameters.panelState == PanelParameters.PanelState.start) continue;
                            panelParameters.SetPanelState("start");

                            break;
                        case NarrativePanelControllerBehaviour.PanelState.Middle:
                            if (panelParameters.panelState == PanelParameters.PanelState.middle) continue;
                            panelParameters.SetPanelState("middle");

                            break;
                        case NarrativePanelControllerBehaviour.PanelState.End:
                            if (panelParameters.panelState != PanelParameters.PanelState.end)
                            {
                                panelParameters.SetPanelState("end");
                            }

                            break;
                    }                    
                }
            }
        }
    }
}
