/*
 * Renders a grid visualisation texture: a camera placed beside the grid draws one quad into a
 * render texture with a hidden shader, which reads a global array of tile positions and heights.
 * The texture and the tiles-per-axis count are published as shader globals so other materials can
 * sample them. Initialize runs 0.125 s after Awake and sets up the camera, texture and globals.
 * After that, OnPostRender refreshes the tile array and draws the quad each frame. The mesh and
 * material are static and built on the first draw.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridVisualiser_OLD_2 : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later instance only logs and never initializes.
    /// </summary>
    public static GridVisualiser_OLD_2 instance;

    /// <summary>
    /// Texture resolution used for the distance field.
    /// </summary>
    /// 1024 = IPHONE X
    /// 1366 = IPAD PRO 12.9 2ND GEN
    [Range(16, 2048)]
    public int textureSize = 1024;

    /// <summary>
    /// Roundness and sharpness are copied to the material only when CreateMaterial first builds it,
    /// so changes after the first draw do not reach the shader.
    /// </summary>
    [Header("Shader settings")]
    [Range(0.001f, 1)]
    public float roundness = 0.2f;

    [Range(0, 75)]
    public float sharpness = 25;

    private TileManager _tileManager;
    private RenderTexture _renderTexture;

    private Camera _textureGenerationCamera;
    private static Material _textureGenerationMaterial;
    private static Mesh _textureGenerationMesh;

    private readonly List<Vector4> _tilePositions = new();

    /// <summary>
    /// Property IDs are resolved once so the per-frame Shader calls skip string lookups.
    /// </summary>
    private static readonly int TilePositionsShaderParam = Shader.PropertyToID("PositionArray");
    private static readonly int TilePositionsLengthShaderParam = Shader.PropertyToID("PositionArrayLength");
    private static readonly int RoundnessShaderParam = Shader.PropertyToID("_Roundness");
    private static readonly int SharpnessShaderParam = Shader.PropertyToID("_Sharpness");
    private static readonly int GridVisualisationTextureShaderParam = Shader.PropertyToID("GridVisualisationTexture");
    private static readonly int GridVisualisationTilesPerAxisCountShaderParam = Shader.PropertyToID("GridVisualisationTilesPerAxisCount");

    private bool _initialized;

    private void Awake()
    {
        if (instance != null)
        {
            Debug.Log("There is another instance of GridVisualiser, this can cause errors.");
            return;
        }

        instance = this;
        Invoke(nameof(Initialize), 0.125f);
    }

    private void Initialize()
    {
        _tileManager = TileManager.Instance;

        // Setup the camera information for the generation.
        float halfSize = _tileManager.gridSize.x / 2f;
        _textureGenerationCamera = GetComponent<Camera>();
        // An orthographic size of half the grid width makes the view span the grid; e.g.
        // gridSize.x = 8 gives size 4 and a camera at (-96, 0, 4).
        _textureGenerationCamera.orthographicSize = halfSize;
        // The 100-unit shift along -x matches the offset added to every tile position in
        // UpdateTilePositions, so tiles and camera share the same frame.
        _textureGenerationCamera.transform.position = new Vector3(halfSize, 0, halfSize) + Vector3.left * 100;

        // Setup the texture.
        _renderTexture = new RenderTexture(textureSize, textureSize, 24, UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_UInt);
        // With this target set, the quad drawn in OnPostRender ends up in _renderTexture.
        _textureGenerationCamera.targetTexture = _renderTexture;

        Shader.SetGlobalTexture(GridVisualisationTextureShaderParam, _renderTexture);
        Shader.SetGlobalInt(GridVisualisationTilesPerAxisCountShaderParam, _tileManager.gridSize.x);

        _initialized = true;
    }

    /// <summary>
    /// Runs after this camera renders and is skipped until Initialize has set the tile manager and
    /// texture.
    /// </summary>
    private void OnPostRender()
    {
        if (!_initialized) { return; }

        UpdateTilePositions();
        DrawMesh();
    }

    private void DrawMesh()
    {
        // Both calls return at once after the first frame, so the grid size read here only matters
        // for that first build.
        CreateMesh(_tileManager.gridSize.x);
        CreateMaterial();

        _textureGenerationMaterial.SetPass(0);
        // Draws at once with pass 0, placed at the camera position so the quad is centred in its
        // view.
        Graphics.DrawMeshNow(_textureGenerationMesh, _textureGenerationCamera.transform.position, Quaternion.identity);
    }

    private void CreateMaterial()
    {
        // Created once per run and kept in a static field shared by every instance.
        if (_textureGenerationMaterial) { return; }

        _textureGenerationMaterial = new Material(Shader.Find("Hidden/GridVisualiserTextureGeneration"))
        {
            hideFlags = HideFlags.HideAndDontSave
        };
        _textureGenerationMaterial.SetFloat(RoundnessShaderParam, roundness);
        _textureGenerationMaterial.SetFloat(SharpnessShaderParam, sharpness);
    }

    private static void CreateMesh(float tilesPerAxis)
    {
        if (_textureGenerationMesh) { return; }

        // Make the mesh bounds twice as long as wide (based on default texture).
        var triangles = new[] { 0, 1, 2, 2, 1, 3 };
        // Corners lie at ±tilesPerAxis/2 in x and z with y = 0; e.g. 8 tiles per axis gives
        // corners at ±4.
        var vertices = new[]
        {
            new Vector3(-0.5f, 0, -0.5f) * tilesPerAxis,
            new Vector3(-0.5f, 0, 0.5f) * tilesPerAxis,
            new Vector3(0.5f, 0, -0.5f) * tilesPerAxis,
            new Vector3(0.5f, 0, 0.5f) * tilesPerAxis
        };

        // For 8 tiles per axis this is a 16 by 1 by 8 box around the origin.
        var bounds = new Bounds(Vector3.zero, new Vector3(tilesPerAxis * 2f, 1, tilesPerAxis));

        _textureGenerationMesh = new Mesh
        {
            name = "Texture Generation Mesh",
            vertices = vertices,
            triangles = triangles,
            bounds = bounds
        };
    }

    private void UpdateTilePositions()
    {
        _tilePositions.Clear();

        // Update the layers based on the active path.
        foreach (Tile tile in _tileManager.allTiles)
        {
            // Skips portal tiles and tiles that are null or destroyed.
            if (tile is PortalTile || !tile) { continue; }

            // x and z carry the shifted world position, y is replaced by the tile's world height
            // scale, and w is 1 only for a movable tile.
            Vector4 position = tile.tileTransform.position + Vector3.left * 100;
            float height = tile.tileTransform.lossyScale.y;
            position.y = height;
            position.w = 0f;
            if (tile.tileState == Tile.TileState.Movable)
            {
                position.w = 1f;
            }
            _tilePositions.Add(position);

            // Each tile adds a second entry for its ghost; converting the Vector3 sum to Vector4
            // sets w to 0, so ghost entries are never marked movable and the array holds two
            // entries per counted tile.
            position = tile.ghostTile.tileTransform.position + Vector3.left * 100;
            height = tile.ghostTile.tileTransform.lossyScale.y;
            position.y = height;
            _tilePositions.Add(position);
        }

        // Last valid index rather than count; -1 when no tiles were added, and then the array is
        // left as it was, since an empty array cannot be set.
        Shader.SetGlobalInt(TilePositionsLengthShaderParam, _tilePositions.Count - 1);
        if (_tilePositions.Count > 0) Shader.SetGlobalVectorArray(TilePositionsShaderParam, _tilePositions.ToArray());
    }

    /// <summary>
    /// Runs when the value changes in the editor, so textureSize is snapped before Initialize uses
    /// it.
    /// </summary>
    private void OnValidate()
    {
        NearestPowerOfTwo(ref textureSize);
    }

    /// <summary>
    /// Rounds n to the closest power of two, with the shifts copying the top set bit of n-1
    /// downward to reach the next power up. E.g. 1000 gives 1024 (24 away versus 488 from 512), 700
    /// gives 512, and a tie such as 768 goes up to 1024.
    /// </summary>
    private void NearestPowerOfTwo(ref int n)
    {
        // next power of 2
        int val = n;

        val--;
        val |= val >> 1;
        val |= val >> 2;
        val |= val >> 4;
        val |= val >> 8;
        val |= val >> 16;
        val++;

        // val of previous power of 2
        int tVal = val >> 1;

        // whichever is closest
        n = (val - n) > (n - tVal) ? tVal : val;
    }
}
