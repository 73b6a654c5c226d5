using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a distance-field texture of the grid with a jump-flooding shader each frame and publishes
/// it and the tile data as shader globals.
/// </summary>
public class GridVisualiser_JFA_OLD : MonoBehaviour
{
    public static GridVisualiser_JFA_OLD Instance;

    /// <summary>
    /// Texture resolution used for the distance field.
    /// </summary>
    /// 1024 = IPHONE X
    /// 1366 = IPAD PRO 12.9 2ND GEN
    [Range(16, 2048)]
    public int textureSize = 1024;

    /// <summary>
    /// Maximum amount of jump flooding steps per iteration.
    /// </summary>
    [Range(0, 32)]
    public int steps = 12;
    public Shader jfaShader;
    public RenderTexture renderTexture;

    private readonly List<Vector4> _tilePositions = new();

    private const int PASS_INIT = 0;
    private const int PASS_JUMP = 1;

    private Material _material;
    private bool _initialized;

    private TileManager _tileManager;

    private void Awake()
    {
        if (Instance != null)
        {
            Debug.Log("There is another instance of GridVisualiser, this can cause errors.");
            return;
        }

        Instance = this;
        // Delayed so TileManager.Instance exists before Initialize reads it.
        Invoke(nameof(Initialize), 0.125f);
        // Unity fixes a global array's size on first set, so this reserves 1023 entries; each
        // non-portal tile adds two, so more than 511 tiles do not fit.
        Shader.SetGlobalVectorArray("PositionArray", new Vector4[1023]);
    }

    private void Initialize()
    {
        _tileManager = TileManager.Instance;

        renderTexture = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.Default);
        Shader.SetGlobalTexture("GridVisualisationTexture", renderTexture);
        Shader.SetGlobalInt("GridVisualisationTilesPerAxisCount", _tileManager.gridSize.x);

        _initialized = true;
    }

    private void Update()
    {
        if (!_initialized)
        {
            return;
        }

        RenderImage();
    }

    private void RenderImage()
    {
        UpdateTilePositions();
        RenderTexture edt = BuildDistanceField(renderTexture);
        Graphics.Blit(edt, renderTexture);
        RenderTexture.ReleaseTemporary(edt);
    }

    private void UpdateTilePositions()
    {
        _tilePositions.Clear();

        // Update the layers based on the active path.
        foreach (Tile tile in _tileManager.allTiles)
        {
            if (tile is PortalTile || !tile) { continue; }

            // Divides by tiles per axis: on an 8-wide grid, x = 4 becomes 0.5.
            Vector4 position = tile.tileTransform.position / _tileManager.gridSize.x;
            float height = tile.tileTransform.lossyScale.y;
            // y holds the tile's height (its world Y scale) instead of its Y position, and w is 1
            // only for filled tiles.
            position.y = height;
            position.w = 0f;
            if (tile.tileState == Tile.TileState.Movable)
            {
                position.w = 1f;
            }
            _tilePositions.Add(position);

            // Converting the Vector3 back sets w to 0, so ghost entries are never marked filled.
            position = tile.ghostTile.tileTransform.position / _tileManager.gridSize.x;
            height = tile.ghostTile.tileTransform.lossyScale.y;
            position.y = height;
            _tilePositions.Add(position);
        }

        // Passes the last valid index, not the count; it is -1 when no tiles were added, and the
        // array is then left as it was, since an empty array cannot be set.
        Shader.SetGlobalInt("PositionArrayLength", _tilePositions.Count - 1);
        if (_tilePositions.Count > 0) { Shader.SetGlobalVectorArray("PositionArray", _tilePositions.ToArray()); }
    }

    private RenderTexture BuildDistanceField(RenderTexture sourceTex)
    {
        if (!TryInitMaterial())
        {
            return null;
        }

        // Minimum steps required for a full distance field is log2(texture diagonal).
        // But because we don't have a globally defined resolution it's better to just go
        // up to the allowed max.
        steps = Mathf.Clamp(steps, 0, 32);

        RenderTexture buff1 = GetTempTexture(sourceTex);
        RenderTexture buff2 = GetTempTexture(sourceTex);

        Graphics.Blit(sourceTex, buff1, _material, PASS_INIT);

        for (int i = Mathf.RoundToInt(Mathf.Pow(2, steps - 1)); i != 0; i /= 2)
        {
            _material.SetFloat("_Step", i);
            Graphics.Blit(buff1, buff2, _material, PASS_JUMP);

            (buff1, buff2) = (buff2, buff1);
        }

        // buff1 holds the result; the caller must release it after use.
        RenderTexture.ReleaseTemporary(buff2);

        return buff1;
    }

    private bool TryInitMaterial()
    {
        if (_material != null)
        {
            return true;
        }
        _material = new Material(jfaShader)
        {
            hideFlags = HideFlags.HideAndDontSave,
            name = "Distance Field Generation Material"
        };

        return true;
    }

    private RenderTexture GetTempTexture(RenderTexture sourceTex)
    {
        RenderTexture rt = RenderTexture.GetTemporary(sourceTex.width, sourceTex.height, 0, RenderTextureFormat.Default);
        rt.wrapMode = TextureWrapMode.Clamp;

        return rt;
    }

    private void OnValidate()
    {
        // Snaps textureSize to the nearest power of two when it is edited in the Inspector.
        NearestPowerOfTwo(ref textureSize);
    }

    private void NearestPowerOfTwo(ref int n)
    {
        //Next power of 2.
        int val = n;

        val--;
        val |= val >> 1;
        val |= val >> 2;
        val |= val >> 4;
        val |= val >> 8;
        val |= val >> 16;
        val++;

        // Value of previous power of 2.
        int tVal = val >> 1;

        // Whichever is closest.
        n = (val - n) > (n - tVal) ? tVal : val;
    }
}
