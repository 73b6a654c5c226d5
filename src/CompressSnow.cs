/*
 * Deforms a snow surface by painting into a 1024×1024 float render texture, which the object's
 * snow material reads as a splat map along with the snowHeight and heightOffset values sent in
 * Start. Each LateUpdate can first run a snowfall pass over the whole texture through the add-snow
 * shader. Then, for each listed transform that is active and has moved (or draws continuously), it
 * casts a ray straight down. If the ray hits this object, it stamps a brush at the hit's texture
 * coordinate through the draw shader. OnValidate copies each transform's name into its list entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class CompressSnow : MonoBehaviour
{
    /// <summary>
    /// One object that presses into the snow, with its own brush settings; LateUpdate writes
    /// prevFramePosition to detect movement.
    /// </summary>
    [System.Serializable]
    public class SnowCompressionTransform
    {
        [HideInInspector]
        public string name;
        public Transform transform;
        /// <summary>
        /// Sent to the draw shader as _Size and _Strength for this object's stamp.
        /// </summary>
        [Range(1,500)]
        public float brushSize = 4f;
        [Range(0,1)]
        public float brushStrength = 1f;
        /// <summary>
        /// When false, the brush stamps only on frames where the transform's position changed.
        /// </summary>
        public bool continuousDraw = false;
        [HideInInspector]
        public Vector3 prevFramePosition;
    }
    
    /// <summary>
    /// Property IDs are looked up once, so the per-frame Set calls skip string lookups.
    /// </summary>
    private static readonly int shader_param_strength = Shader.PropertyToID("_Strength");
    private static readonly int shader_param_splatMap = Shader.PropertyToID("_SplatMap");
    private static readonly int shader_param_height = Shader.PropertyToID("_Height");
    private static readonly int shader_param_coordinates = Shader.PropertyToID("_Coordinates");
    private static readonly int shader_param_size = Shader.PropertyToID("_Size");
    private static readonly int shader_param_heightOffset = Shader.PropertyToID("_HeightOffset");

    #region Public Variables
    
    public Shader drawShader;
    public Shader addSnowShader;
    
    /// <summary>
    /// Snowfall runs only when this value is above -1. The per-frame strength is deltaTime /
    /// snowFall, so larger values fill more slowly.
    /// </summary>
    public float snowFall = -1f;
    [Range(0.001f, 1f)]
    public float snowHeight = 0.25f;
    public float heightOffset = -5;

    [Space]
    public List<SnowCompressionTransform> transformsToCompressSnow;
    
    #endregion
    
    #region Private Variables
    
    private RenderTexture _splatMapRT;

    private Material _snowMaterial;
    private Material _drawMaterial;
    private Material _addSnowMaterial;
    
    #endregion
    
    private void Start()
    {
        _drawMaterial = new Material(drawShader);
        _addSnowMaterial = new Material(addSnowShader);
        
        // To ensure enough space above the terrain to for the fall animation
        var mesh = GetComponent<MeshFilter>().mesh;
        var bounds = mesh.bounds;
        // Bounds.Expand grows the total size, so adding 20 upward puts 10 units above and 10 below
        // the original extents.
        bounds.Expand(Vector3.up * 20f);
        mesh.bounds = bounds;
        
        _snowMaterial = GetComponent<MeshRenderer>().material;

        // Float channels with no depth buffer; stamps and snowfall accumulate in this texture
        // across frames.
        _splatMapRT = new RenderTexture(1024, 1024, 0, RenderTextureFormat.ARGBFloat)
        {
            name = "Splatmap"
        };
        
        // Send splatmap texture & snow height to shader
        _snowMaterial.SetTexture(shader_param_splatMap, _splatMapRT);
        _snowMaterial.SetFloat(shader_param_height, snowHeight);
        _snowMaterial.SetFloat(shader_param_heightOffset, heightOffset);
    }

    private void LateUpdate()
    {
        if (snowFall > -1f)
        {
            // Example: snowFall 10 with deltaTime 0.02 gives a strength of 0.002 for this frame.
            _addSnowMaterial.SetFloat(shader_param_strength, Time.deltaTime / snowFall);
 
            // The splat map is copied to a temporary first so the shader reads the old values
            // while writing into _splatMapRT; the temporary is released in the same frame.
            var temp = RenderTexture.GetTemporary(_splatMapRT.width, _splatMapRT.height, 0, RenderTextureFormat.ARGBFloat);
            Graphics.Blit(_splatMapRT, temp);
            Graphics.Blit(temp, _splatMapRT, _addSnowMaterial);
            RenderTexture.ReleaseTemporary(temp);
        }

        foreach (var compressable in transformsToCompressSnow)
        {
            // Missing or inactive transforms are skipped without updating prevFramePosition.
            if (compressable.transform == null || compressable.transform.gameObject.activeInHierarchy == false) continue;
            
            var transformPosition = compressable.transform.position;
            
            if (compressable.continuousDraw == false)
            {
                var deltaPosition = transformPosition - compressable.prevFramePosition;
                // Only an exactly unchanged position counts as still; the stored position is
                // refreshed before skipping.
                if (deltaPosition.magnitude <= 0)
                {
                    compressable.prevFramePosition = transformPosition;
                    continue;
                }
            }
            
            // The ray reaches only 10 units down, so a transform higher than that above the
            // surface leaves no mark.
            if (Physics.Raycast(new Ray(transformPosition, Vector3.down), out var hit, 10f))
            {
                // Hits on other colliders are ignored. textureCoord is the surface UV that the
                // draw shader uses as the brush center.
                if (hit.collider.gameObject == gameObject)
                {
                    var coordinates = new Vector4(hit.textureCoord.x, hit.textureCoord.y, 0, 0);
                    _drawMaterial.SetVector(shader_param_coordinates, coordinates);
                    _drawMaterial.SetFloat(shader_param_strength, compressable.brushStrength);
                    _drawMaterial.SetFloat(shader_param_size, compressable.brushSize);
                
                    var temp = RenderTexture.GetTemporary(_splatMapRT.width, _splatMapRT.height, 0, RenderTextureFormat.ARGBFloat);
                    Graphics.Blit(_splatMapRT, temp);
                    Graphics.Blit(temp, _splatMapRT, _drawMaterial);
                    RenderTexture.ReleaseTemporary(temp);   
                }
            }

            // Stored whether or not the ray hit, so next frame's movement test compares against
            // this frame.
            compressable.prevFramePosition = transformPosition;
        }
    }

    private void OnValidate()
    {
        // Entries with no transform keep their previous name.
        foreach (var snowCompressionTransform in transformsToCompressSnow.Where(snowCompressionTransform => snowCompressionTransform.transform != null))
        {
            snowCompressionTransform.name = snowCompressionTransform.transform.name;
        }
    }
}
