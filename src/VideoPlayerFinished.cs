// Video Player Finished
// Video player that invokes an event when the video finishes
// eg. this could be used to trigger a menu screen

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

public class VideoPlayerFinished : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public UnityEvent onVideoStartedEvents;
    public UnityEvent onVideoFinishedEvents;

    void Start()
    {
        // Without a videoPlayer, neither event list ever fires.
        if (videoPlayer != null)
        {
            videoPlayer.prepareCompleted += OnVideoReady;
            videoPlayer.loopPointReached += OnVideoFinished; // Subscribe to the event
        }
    }

    private void OnVideoReady(VideoPlayer source)
    {
        // Playback waits for preparation, so the start events fire once the video is ready.
        source.Play();
        onVideoStartedEvents.Invoke();
    }

    void OnVideoFinished(VideoPlayer source)
    {
        // On a looping video, loopPointReached fires at each loop end, and Stop ends playback
        // there.
        source.Stop();
        onVideoFinishedEvents.Invoke(); // Trigger custom actions
    }
}
