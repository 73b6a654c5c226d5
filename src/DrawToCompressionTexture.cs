/*
 * Feeds this camera's target render texture to every shader as the global CompressionTexture and
 * runs each rendered frame through a fade material. OnEnable defers setup by one frame's delta.
 * SetCameraSize then publishes the globals, sizes the view, builds the material and, half a second
 * later, raises its _InitializeTexture flag. OnDisable switches the global flag off and destroys
 * the material.
 */
using UnityEngine;

public class DrawToCompressionTexture : MonoBehaviour {
    [Range(0f, 2f)]
    public float fadeSpeed = 1f;
    public Camera camera;
    public Shader shader;
    public bool drawDebugTexture = false;
    private Material _material;

    private bool _initialized = false;
    private bool _initializeTexture = false;

    private void OnEnable() {
        camera = GetComponent<Camera>();
        Invoke("SetCameraSize", Time.deltaTime);
    }
    
    private void SetCameraSize() {
        Shader.SetGlobalInt("UseCompressionTexture", 1);
        Shader.SetGlobalTexture("CompressionTexture", camera.targetTexture);
        // Orthographic size is half the view height, so a grid 15 wide gives 7.5, the same as the
        // fallback used when there is no TileManager instance.
        camera.orthographicSize = (TileManager.Instance is null) ? 7.5f : TileManager.Instance.gridSize.x / 2f;
        _material = new Material(shader) {hideFlags = HideFlags.HideAndDontSave};
        _material.SetFloat("_FadeSpeed", fadeSpeed);
        Invoke("TextureInitialized", 0.5f);
        _initialized = true;
    }
    
    private void TextureInitialized() {
        _material.SetFloat("_InitializeTexture", 1f);
    }
    
    private void OnRenderImage(RenderTexture src, RenderTexture dest) {
        // Before the delayed setup has created _material there is nothing to blit with, so the
        // frame is skipped.
        if (!_initialized) { return; }
        Graphics.Blit(src, dest, _material);
    }

    private void OnGUI() {
        if (drawDebugTexture) {
            GUI.DrawTexture(new Rect(0f, 0f, Screen.height / 4f, Screen.height / 4f), camera.targetTexture, ScaleMode.ScaleToFit, true, 1f);
        }
    }

    private void OnDisable() {
        Shader.SetGlobalInt("UseCompressionTexture", 0);
        // Cancels a pending SetCameraSize or TextureInitialized so neither runs after the material
        // below is destroyed.
        CancelInvoke();
        _initialized = false;
        DestroyImmediate(_material);
    }
}
