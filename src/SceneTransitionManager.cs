/*
 * Draws a full-screen quad with a pinhole material after the camera renders, and animates the
 * pinhole size to fade the view open or closed. OnEnable registers the single instance, sets the
 * size to zero and starts an opening fade. Each ToggleFade call alternates direction based on
 * _opaque: closing shrinks the pinhole around the players' midpoint, and opening grows it from
 * screen centre. Interaction is blocked for the duration of each fade.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class SceneTransitionManager : MonoBehaviour
{
    /// <summary>
    /// Cached once so the per-frame SetFloat and SetVector calls avoid string lookups.
    /// </summary>
    private static readonly int PINHOLE_SIZE_SHADER_PARAM = Shader.PropertyToID("_PinholeSize");
    private static readonly int PINHOLE_CENTRE_SHADER_PARAM = Shader.PropertyToID("_PinholeCentre");

    public static SceneTransitionManager Instance;
    public Material PinholeMaterial;
    
    [Range(0, 1)] public float PinholeSize = 1;
    public Vector2 PinholeCentre = Vector2.one / 2;

    private float offset = -0.1f;
    [SerializeField] public float fadeTime = 0.9f;

    private Camera cam;
    
    private IEnumerator _fadeCoroutine;
    /// <summary>
    /// Starts true to match the zero size set in OnEnable, so the first toggle opens.
    /// </summary>
    private bool _opaque = true;
    private bool _isFading;

    private void OnEnable()
    {
        // A second instance returns here without claiming Instance or starting a fade.
        if (Instance != null)
        {
            Debug.LogError("There is already a SceneTransitionManager in the scene. This will cause problems!");
            return;
        }
        
        Instance = this;
        cam = GetComponent<Camera>();

        PinholeSize = 0;
        PinholeMaterial.SetFloat(PINHOLE_SIZE_SHADER_PARAM, 0);
    
        ToggleFade();
    }

    private static System.Collections.Generic.List<PlayerTile> FindPlayerTiles() {
        return TileManager.Instance.allTiles.OfType<PlayerTile>().ToList();
    }

    private static Vector3 FindPlayerMidpoint(System.Collections.Generic.List<PlayerTile> players) {
        return players.Aggregate(Vector3.zero, (current, t) => current + (t.transform.position + Vector3.up)) / players.Count;
    }

    // if adding any camera effect, it needs to be after the bloom for a good result
    private void OnPostRender()
    {
        DrawQuad();
    }

    public void SetPinholeCentre(Vector3 worldPosition)
    {
        Vector2 pinholePosition = cam.WorldToScreenPoint(worldPosition);
        var screenSize = new Vector2(Screen.width, Screen.height);
        pinholePosition.Scale(new Vector2(1f / screenSize.x, 1f / screenSize.y));
        PinholeCentre = pinholePosition;
    }
    
    [ContextMenu("Toggle Fade")]
    public void ToggleFade(bool overridePlayerMidpoint = false)
    {
        // Interrupting a fade does not flip _opaque, so the restarted coroutine continues in the
        // same direction from the current PinholeSize.
        if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
        _fadeCoroutine = DoToggleFade(overridePlayerMidpoint);
        StartCoroutine(_fadeCoroutine);
    }

    public void SetFadeTime(float newFadeTime)
    {
        fadeTime = newFadeTime;
    }
    
    public void SetFadeMaterial(Material newMaterial)
    {
        // The new material starts at full size even if PinholeSize differs, until a fade writes it
        // again.
        newMaterial.SetFloat(PINHOLE_SIZE_SHADER_PARAM, 1);
        PinholeMaterial = newMaterial;
    }

    public bool IsCurrentlyFading() {
        return _isFading;
    }

    private IEnumerator DoToggleFade(bool overridePlayerMidPoint)
    {
        _isFading = true;
        if (InputManager.Instance != null)
        {
            InputManager.Instance.AllowInteract = false;
        }

        if (!_opaque)
        {
            if (TileManager.Instance != null && !overridePlayerMidPoint)
            {
                // Each player's position is raised one unit before averaging, e.g. players at
                // (0,0,0) and (4,0,0) centre the pinhole on (2,1,0).
                SetPinholeCentre(FindPlayerMidpoint(FindPlayerTiles()));
            }

            // Each frame subtracts deltaTime/fadeTime; at 60 fps with fadeTime 0.9 that is about
            // 0.0185, so roughly 54 frames. The final overshoot below zero is clamped after the
            // loop.
            while (PinholeSize >= 0)
            {
                PinholeSize -= Time.deltaTime / fadeTime;
                
                PinholeMaterial.SetFloat(PINHOLE_SIZE_SHADER_PARAM, PinholeSize);
                PinholeMaterial.SetVector(PINHOLE_CENTRE_SHADER_PARAM, PinholeCentre);
                
                yield return new WaitForEndOfFrame();
            }

            PinholeSize = 0;
            _opaque = true;
        }
        else
        {
            
            // Opening always centres on the screen, whatever overridePlayerMidPoint says.
            PinholeCentre = Vector2.one / 2;
            
            yield return new WaitForSeconds(0.25f);
            
            while (PinholeSize <= 1)
            {
                PinholeSize += Time.deltaTime / fadeTime;
                
                PinholeMaterial.SetFloat(PINHOLE_SIZE_SHADER_PARAM, PinholeSize);
                PinholeMaterial.SetVector(PINHOLE_CENTRE_SHADER_PARAM, PinholeCentre);
                
                yield return new WaitForEndOfFrame();
            }
            PinholeSize = 1;
            _opaque = false;
        }

        if (InputManager.Instance != null)
        {
            // If an interface window became visible during the fade, input stays blocked.
            if (InteractableInterfaceSystem.Instance == null || !InteractableInterfaceSystem.Instance.IsAnyWindowVisible())
            {
                InputManager.Instance.AllowInteract = true;
            }
        }

        _isFading = false;
        
        yield return null;
    }

    private void DrawQuad()
    {
        GL.PushMatrix();
        PinholeMaterial.SetPass(0);
        
        float offsetXPixels = offset;
        // The horizontal inset is divided by the aspect ratio; with -0.1 at 16:9 it is about
        // -0.056, so the quad overhangs each side by that and top and bottom by 0.1.
        float offsetXProportion = offsetXPixels / (Screen.width / (float) Screen.height);
        float depthOffset = -cam.farClipPlane * 0;

        // Orthographic 0–1 space, so vertex coordinates are screen fractions.
        GL.LoadOrtho();
        
        GL.Begin(GL.QUADS);
        
        // The u coordinate runs opposite to x, so the material is mirrored left to right, while v
        // follows y.
        GL.TexCoord2(1 - offsetXProportion, 0 + offsetXPixels);
        GL.Vertex3(0 + offsetXProportion , 0 + offsetXPixels, depthOffset);
        
        GL.TexCoord2(1 - offsetXProportion, 1 - offsetXPixels);
        GL.Vertex3(0 + offsetXProportion , 1 - offsetXPixels, depthOffset);
        
        GL.TexCoord2(0 + offsetXProportion, 1 - offsetXPixels);
        GL.Vertex3(1 - offsetXProportion, 1 - offsetXPixels, depthOffset);
        
        GL.TexCoord2(0 + offsetXProportion, 0 + offsetXPixels);
        GL.Vertex3(1 - offsetXProportion , 0 + offsetXPixels, depthOffset);
        
        GL.End();

        GL.PopMatrix();
    }
}
