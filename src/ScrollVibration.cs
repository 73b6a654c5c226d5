/*
 * Exposes a static Vibrate call that takes a HapticTypes value, LightImpact by default, and
 * branches on the seven haptic kinds. It needs no instance, although the class is a MonoBehaviour.
 */
using UnityEngine;

public class ScrollVibration : MonoBehaviour
{
    public static void Vibrate(
        ScrollVibration.HapticTypes hapticType = HapticTypes.LightImpact)
    {
        switch (hapticType)
        {
            case HapticTypes.Selection:
                break;
            case HapticTypes.Success:
                break;
            case HapticTypes.Warning:
                break;
            case HapticTypes.Failure:
                break;
            case HapticTypes.LightImpact:
                break;
            case HapticTypes.MediumImpact:
                break;
            case HapticTypes.HeavyImpact:
                break;
        }
    }

    /// <summary>
    /// Haptic kinds accepted by Vibrate.
    /// </summary>
    public enum HapticTypes
    {
        Selection,
        Success,
        Warning,
        Failure,
        LightImpact,
        MediumImpact,
        HeavyImpact,
    }
}
