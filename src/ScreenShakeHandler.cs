/*
 * Shakes this object's position, either once for duration seconds with an amplitude shaped by
 * amplitudeCurve, or every frame until stopped. Both modes offset from _startPosition, and each
 * stop path puts the transform back there. Starting either mode cancels a running one-shot first
 * and restores the position, so the next start point is not captured mid-shake.
 */
using System.Collections;
using UnityEngine;

public class ScreenShakeHandler : MonoBehaviour {
    [Range(0f, 6f)]
    public float duration = 0.125f;
    [Range(0f, 1f)]
    public float amplitude = 0.1f;
    public AnimationCurve amplitudeCurve;

    private Transform _thisTransform;
    private IEnumerator _coroutine;
    private Vector3 _startPosition;
    private bool _doContinuousUpdate;

    private void Start() {
        _thisTransform = transform;
    }
    
    [ContextMenu("Do Screen Shake")]
    public void DoScreenShake() {
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _thisTransform.position = _startPosition;
        }

        _coroutine = ScreenShake();
        StartCoroutine(_coroutine);
    }

    public void StartContinuousScreenShake() {
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _thisTransform.position = _startPosition;
            _coroutine = null;
        }

        // Captured after the restore above, so the continuous shake centres on the unshaken
        // position.
        _startPosition = _thisTransform.position;
        _doContinuousUpdate = true;
    }
    
    public void StopContinuousScreenShake() {
        if (_coroutine != null) {
            StopCoroutine(_coroutine);
            _thisTransform.position = _startPosition;
            _coroutine = null;
        }

        _doContinuousUpdate = false;
        _thisTransform.position = _startPosition;
    }

    private void Update() {
        if (!_doContinuousUpdate) {
            return;
        }
        
        // Each axis gets a uniform offset in [-1, 1], so with amplitude 0.1 the object moves at
        // most 0.1 units per axis.
        Vector3 shakeVector = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        _thisTransform.position = _startPosition + shakeVector * amplitude;
    }

    private IEnumerator ScreenShake() {
        // A continuous shake keeps its own start, as the current position is already shaken.
        if (!_doContinuousUpdate) _startPosition = _thisTransform.position;
        float time = 0f;
        while (time < duration) {
            float lerpVal = time / duration;
            Vector3 randomVector = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            // The curve is sampled at normalised time: with duration 0.125, time 0.0625 evaluates
            // it at 0.5.
            float lerpedAmplitude = amplitude * amplitudeCurve.Evaluate(lerpVal);
            _thisTransform.position = _startPosition + randomVector * lerpedAmplitude;
            // Scaled deltaTime, so the one-shot shake makes no progress while timeScale is 0.
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        _thisTransform.position = _startPosition;
        // Clearing the handle tells the start and stop methods that no one-shot is running.
        _coroutine = null;
    }
}
