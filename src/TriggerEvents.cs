/*
 * Invokes one UnityEvent at the lifecycle point chosen by triggerType. Other matches no callback,
 * so with Other the event runs only through ExecuteEvents.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerEvents : MonoBehaviour
{
    public enum TriggerType
    {
        OnStart,
        OnDestroy,
        OnEnable,
        OnDisable,
        Other
    }

    public TriggerType triggerType;
    public UnityEvent eventsToExecute;

    // Start is called before the first frame update
    void Start()
    {
        if (triggerType == TriggerType.OnStart)
        {
            eventsToExecute.Invoke();
        }
    }

    private void OnDestroy()
    {
        if (triggerType == TriggerType.OnDestroy)
        {
            eventsToExecute.Invoke();
        }
    }

    private void OnDisable()
    {
        if (triggerType == TriggerType.OnDisable)
        {
            eventsToExecute.Invoke();
        }
    }

    private void OnEnable()
    {
        if (triggerType == TriggerType.OnEnable)
        {
            eventsToExecute.Invoke();
        }
    }

    /// <summary>
    /// Invokes the event regardless of triggerType, for calls from other events or scripts.
    /// </summary>
    public void ExecuteEvents()
    {
        eventsToExecute.Invoke();
    }
}
