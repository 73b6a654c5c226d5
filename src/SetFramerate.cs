/*
 * Sets the application's target frame rate to the configured value each time this component is
 * enabled.
 */
using UnityEngine;

public class SetFramerate : MonoBehaviour
{
    public int targetFrameRate = 120;

    private void OnEnable() {
        Application.targetFrameRate = targetFrameRate;
    }
}
