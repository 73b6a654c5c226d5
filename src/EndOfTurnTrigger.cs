/*
 * Steps a trigger value once per settled turn through numberOfStates evenly spaced values. Repeat
 * mode wraps back to 0 and PingPong mode bounces between 0 and 1; Decrease mirrors the value as 1
 * minus it.
 */
using UnityEngine;

public class EndOfTurnTrigger : Trigger
{
    public enum RepeatMode
    {
        Repeat,
        PingPong
    }
    public RepeatMode repeatMode;
    
    public enum ValueChangeType
    {
        Increase,
        Decrease
    }
    public ValueChangeType valueChangeType;
    
    [Range(1,10)]
    public int numberOfStates = 1;
    private float _endOfTurnValue;
    private int _turnCount;

    protected override void Init()
    {
        base.Init();
        TileManager.Instance.CheckTilesAreSettled += settled =>
        {
            if (settled == true)
            {
                SetTriggerValue();
            }
        };

        // Sends the starting value 0.2 seconds after init, before any turn has been counted.
        Invoke("CallTriggerUpdate", 0.2f);
    }

    private void SetTriggerValue()
    {
        var stateFraction = 1f / numberOfStates;
        _turnCount++;
        switch (repeatMode)
        {
            case RepeatMode.Repeat:
                // With 4 states the step is 0.25. Repeat gives 0.25, 0.5, 0.75, 1, 0, 0.25,
                // because wrapping at 1.25 keeps 1 reachable. PingPong gives 0.25, 0.5, 0.75, 1,
                // 0.75, 0.5.
                _endOfTurnValue = Mathf.Repeat(_turnCount * stateFraction, 1f + stateFraction);
                break;
            case RepeatMode.PingPong:
                _endOfTurnValue = Mathf.PingPong(_turnCount * stateFraction, 1);
                break;
        }

        CallTriggerUpdate();
        TileManager.Instance.RefreshTiles(false);
    }

    private void CallTriggerUpdate()
    {
        if (valueChangeType == ValueChangeType.Decrease)
        {
            _endOfTurnValue = 1f - _endOfTurnValue;
        }
        OnTriggerUpdateReceived(_endOfTurnValue);
    }
}
