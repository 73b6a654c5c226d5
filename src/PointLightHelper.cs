/*
 * Sets a light's intensity and range every frame from the values it had at Start, scaled by the
 * object's world x scale, and per flickerType adds random noise to one of them, both, or neither.
 */
using UnityEngine;

public class PointLightHelper : MonoBehaviour {
    public enum FlickerType {
        Intensity,
        Range,
        Both,
        None
    }

    public FlickerType flickerType;

    [Range(0, 1)]
    public float flickerPercent = 0;

    private Light _light;
    private float _baseRange;
    private float _baseIntensity;

    /// <summary>
    /// The base values are read only once, so changes made to the light later are overwritten each
    /// frame.
    /// </summary>
    private void Start() {
        _light = GetComponent<Light>();
        _baseIntensity = _light.intensity;
        _baseRange = _light.range;
    }

    private void Update() {
        float multiplicationFactor = transform.lossyScale.x;
        switch (flickerType) {
            case FlickerType.Intensity:
                // Only the noise term is scaled. Base intensity 2, flickerPercent 0.1 and scale 2
                // give 2 plus a value between -0.4 and 0.4.
                _light.intensity = _baseIntensity + Random.Range(-flickerPercent, flickerPercent) * _baseIntensity * multiplicationFactor;
                _light.range = _baseRange * multiplicationFactor;
                break;
            case FlickerType.Range:
                _light.range = _baseRange + Random.Range(-flickerPercent, flickerPercent) * _baseRange * multiplicationFactor;
                _light.intensity = _baseIntensity * multiplicationFactor;
                break;
            case FlickerType.Both:
                _light.intensity = _baseIntensity + Random.Range(-flickerPercent, flickerPercent) * _baseIntensity * multiplicationFactor;              
                // Intensity and range each draw their own random value, so they vary
                // independently.
                _light.range = _baseRange + Random.Range(-flickerPercent, flickerPercent) * _baseRange * multiplicationFactor;
                break;
            case FlickerType.None:
            // None, and any value outside the enum, scales both values with no noise.
            default:
                _light.intensity = _baseIntensity * multiplicationFactor;
                _light.range = _baseRange * multiplicationFactor;
                break;
        }
    }
}
