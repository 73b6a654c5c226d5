/*
 * Invokes one UnityEvent from whichever Unity callback triggerType selects: trigger or collision
 * enter, exit or stay, enable, disable, destroy, every Update, or a delay after each enable. Each
 * callback compares triggerType, so only the matching one calls TriggerEvents. With Manual no
 * callback here matches, and the events never fire from this component.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExecuteUnityEvents : MonoBehaviour
{
    public enum TriggerType
    {
        OnTriggerEnter,
        OnTriggerExit,
        /// <summary>
        /// Stay callbacks arrive on every physics step while contact lasts, so the events can run
        /// many times per second.
        /// </summary>
        OnTriggerStay,
        OnCollisionEnter,
        OnCollisionExit,
        OnCollisionStay,
        OnEnable,
        OnDisable,
        OnDestroy,
        OnUpdate,
        /// <summary>
        /// The delay is counted from each OnEnable and lasts executionTimer seconds.
        /// </summary>
        AfterTimerExpired,
        Manual
    };

    public TriggerType triggerType;
    public UnityEvent eventsToTrigger;
    public float executionTimer = 1;

    private void TriggerEvents()
    {
        eventsToTrigger.Invoke();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggerType == TriggerType.OnTriggerEnter)
        {
            TriggerEvents();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (triggerType == TriggerType.OnTriggerExit)
        {
            TriggerEvents();
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (triggerType == TriggerType.OnTriggerStay)
        {
            TriggerEvents();
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if (triggerType == TriggerType.OnCollisionEnter)
        {
            TriggerEvents();
        }
    }

    private void OnCollisionExit(Collision other)
    {
        if (triggerType == TriggerType.OnCollisionExit)
        {
            TriggerEvents();

        }
    }

    private void OnCollisionStay(Collision other)
    {
        if (triggerType == TriggerType.OnCollisionStay)
        {
            TriggerEvents();
        }
    }

    void OnEnable()
    {
        if (triggerType == TriggerType.OnEnable)
        {
            TriggerEvents();
        }

        if (triggerType == TriggerType.AfterTimerExpired)
        {
            // Schedules TriggerEvents by name; the default executionTimer of 1 gives a one-second
            // delay after enabling.
            Invoke(nameof(TriggerEvents), executionTimer);
        }
    }

    private void OnDisable()
    {
        if (triggerType == TriggerType.OnDisable)
        {
            TriggerEvents();
        }
    }

    private void OnDestroy()
    {
        if (triggerType == TriggerType.OnDestroy)
        {
            TriggerEvents();
        }
    }

    private void Update()
    {
        if (triggerType == TriggerType.OnUpdate)
        {
            // Runs every frame while this mode is chosen.
            TriggerEvents();
        }
    }
}
