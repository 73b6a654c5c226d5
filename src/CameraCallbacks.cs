/*
 * Singleton on a camera that forwards Unity's OnPreRender and OnPostRender calls to the PreRender
 * and PostRender delegates. Either delegate may be left unset.
 */
using System;
using UnityEngine;

public class CameraCallbacks : MonoBehaviour
{
    public static CameraCallbacks Instance;
    
    public Action PreRender;
    public Action PostRender;
    private Camera _camera;
    
    private void OnEnable()
    {
        // A second instance only logs an error, and the first stays registered.
        if (Instance != null)
        {
            Debug.LogError("There are multiple instances of CameraCallbacks, this can lead to errors.");
            return;
        }
        
        Instance = this;
        _camera = GetComponent<Camera>();
    }

    public Camera GetCamera()
    {
        return _camera;
    }
    
    private void OnPreRender()
    {
        PreRender?.Invoke();
    }

    private void OnPostRender()
    {
        PostRender?.Invoke();
    }
}
