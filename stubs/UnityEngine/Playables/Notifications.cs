// Stand-in for Unity's UnityEngine.Playables notifications (INotification, INotificationReceiver),
// written for this project from its callers in src/.
namespace UnityEngine.Playables
{
    /// <summary>Something a timeline sends to receivers, e.g. a SignalEmitter.</summary>
    public interface INotification
    {
    }

    /// <summary>A component that reacts to notifications sent by a playable.</summary>
    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }
}
