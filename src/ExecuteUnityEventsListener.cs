/*
 * Fires each listed event group once, the first time the listener's value reaches that group's
 * triggerTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ExecuteUnityEventsListener : Listener
{
    [Serializable]
    public class EventTrigger
    {
        public string name;
        /// <summary>
        /// This flag is serialized, so a group already marked as triggered in the inspector never
        /// fires.
        /// </summary>
        public bool hasBeenTriggered;
        public UnityEvent eventsToTrigger;
        [Range(0f,1f)]
        public float triggerTime = 1;
    }
    
    public List<EventTrigger> eventTriggers = new List<EventTrigger>();
    private float _prevValue;
    
    public override void ValueChanged(float newValue)
    {
        foreach (var eventTrigger in eventTriggers)
        {
            if (eventTrigger.hasBeenTriggered == false)
            {
                // A jump past several thresholds in one update fires every group it passes, in
                // list order.
                if (eventTrigger.triggerTime <= newValue)
                {
                    eventTrigger.eventsToTrigger.Invoke();
                    eventTrigger.hasBeenTriggered = true;
                }
            }
        }

        _prevValue = newValue;
    }

    public void LogMessage(string message)
    {
        Debug.Log(message, gameObject);
    }
}
