/*
 * Turns tile state into a small float texture with one texel per grid cell, then blits it each
 * frame through a material made from blitShader into a larger render texture that is exposed to
 * every shader as GridVisualisationTexture. Start subscribes to the tile manager's settled event
 * and schedules Init 0.125 s later. Init allocates both textures and the material, writes every
 * tile once, and sets _initialized, which gates both Update and the settled handler. After that,
 * Update rewrites the texels of raise tiles and path tiles, uploads them and blits again. Each
 * texel holds world x and z, a remapped height scale in y, and a state code in w.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GridVisualiser : MonoBehaviour
{
    /// <summary>
    /// Only read when Init allocates the render texture, so a change made after Init has no effect;
    /// OnValidate keeps it a power of two.
    /// </summary>
    [Range(32, 2048)]
    public int renderTextureSize = 1024;
    [Range(0f, 200f)]
    public float sharpness = 25f;
    [Range(0.001f, 1f)]
    public float roundness = 0.2f;
    [Range(1f, 4f)]
    public float raiseTileRoundnessMultiplier = 1.5f;
    /// <summary>
    /// Multiplies the height scale of movable tiles that are on the path or selected, before it is
    /// remapped into the texel's y.
    /// </summary>
    [Range(0.5f, 1f)]
    public float tileOnPathScale = 0.9f;
    public Shader blitShader;
    [Space]
    public bool updateTexturesAtRuntime;
    
    /// <summary>
    /// Start sets this global to 0 for all shaders.
    /// </summary>
    private static readonly int UseShadows = Shader.PropertyToID("UseShadows");
    private readonly List<RaiseTileListener> _raisedTiles = new List<RaiseTileListener>();
    
    private bool _initialized;
    private TileManager _tileManager;
    
    /// <summary>
    /// Static, so every instance shares it; it comes from the grid's x size alone, which makes the
    /// texture square.
    /// </summary>
    private static int _gridSize;
    private Texture2D _tilePositionTexture;
    private RenderTexture _renderTexture;
    private Color[] _clearTexture;
    private Material _blitMaterial;
    
    // Initialization
    private void Start()
    {
        _tileManager = TileManager.Instance;
        // Subscribed before Init runs, but OnTilesAreSettled ignores events until _initialized is
        // set.
        _tileManager.CheckTilesAreSettled += OnTilesAreSettled;
        
        Invoke(nameof(Init), 0.125f);
        Shader.SetGlobalInt(UseShadows, 0);
    }
    
    private void OnTilesAreSettled(bool settled)
    {
        // Writes texels but does not upload them; the Apply in Update sends them to the GPU on a
        // later frame.
        if (_initialized && settled)
            UpdateTilePositionTexture(_tileManager.allTiles.Where(tile => tile != tile is PortalTile));
    }
    
    private void Init()
    {
        _gridSize = _tileManager.gridSize.x;
        _clearTexture = new Color[_gridSize * _gridSize];
        for (int i = 0; i < _clearTexture.Length; i++)
        {
            _clearTexture[i] = Color.black;
        }
        
        // Half-float, linear, point-filtered texture, so the blit reads each tile's values
        // unblended; Clamp stops lookups from wrapping across edges.
        _tilePositionTexture = new Texture2D(_gridSize, _gridSize, TextureFormat.RGBAHalf, false, true)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };

        _renderTexture = new RenderTexture(renderTextureSize, renderTextureSize, 0, RenderTextureFormat.ARGBHalf)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            useMipMap = false
        }; 

        _blitMaterial = new Material(blitShader)
        {
            hideFlags = HideFlags.HideAndDontSave,
            name = "distance field generation material"
        };
        
        // Listeners are gathered once here, so ones created after Init are never updated.
        _raisedTiles.AddRange(FindObjectsOfType<RaiseTileListener>());
        
        UpdateTilePositionTexture(_tileManager.allTiles.Where(tile => tile != tile is PortalTile));
        _tilePositionTexture.Apply();
        
        InitializeTextures();
        _initialized = true;
    }
    
    private void Update()
    {
        if (!_initialized)
            return;
        
        if (updateTexturesAtRuntime)
            InitializeTextures();

        // Raise tiles are written first, so a path tile in the same cell overwrites that texel
        // within this frame.
        UpdateRaiseTilePositions(_raisedTiles);

        // Returning here skips Apply and Blit, so texels written above or by the settled handler
        // stay on the CPU until a path object exists.
        if (PathManager.Instance == null || PathManager.Instance.pathObject == null)
            return;
        
        UpdateTilePositionTexture(PathManager.Instance.pathObject.path);
        
        _tilePositionTexture.Apply();
        
        // Sent every frame, so inspector edits to these sliders show up immediately.
        _blitMaterial.SetFloat("_Sharpness", sharpness);
        _blitMaterial.SetFloat("_Roundness", roundness);
        _blitMaterial.SetFloat("_RaiseTileRoundnessMultiplier", raiseTileRoundnessMultiplier);

        Graphics.Blit(_tilePositionTexture, _renderTexture, _blitMaterial);
    }
    
    private void InitializeTextures()
    {
        _blitMaterial.SetFloat("_TilesPerAxis", _gridSize);
        
        Shader.SetGlobalTexture("GridVisualisationTexture", _renderTexture);
        Shader.SetGlobalInt("GridVisualisationTilesPerAxisCount", _gridSize);
    }

    private void UpdateRaiseTilePositions(IEnumerable<RaiseTileListener> raiseTilesToCheck)
    {
        foreach (var raisedTileListener in raiseTilesToCheck)
        {
            var tile = TileManager.Instance.GetTileAtGridPosition(raisedTileListener.gridPosition);
            
            var position = (Vector4) tile.tileTransform.position;

            // True only for tiles that are neither immovable nor raised and are either on the path
            // or currently selected while interaction is allowed and active.
            var movableTileIsOnPathOrSelected = tile.tileState != Tile.TileState.Immovable &&
                                                tile.tileState != Tile.TileState.Raised &&
                                                (tile.isOnPath || (TileSelector.Instance.selectedTile == tile &&
                                                                   InputManager.Instance.AllowInteract &&
                                                                   InputManager.Instance.IsInteracting()));
            
            var tileSize = tile.tileTransform.lossyScale.y * (movableTileIsOnPathOrSelected ? tileOnPathScale : 1);
            // Maps a height scale of 0.5–1 onto 0–1: a path tile with scale 1 and tileOnPathScale
            // 0.9 gives 0.9, which becomes 0.8.
            position.y = Remap(tileSize, 0.5f, 1, 0, 1);
            
            // w code: -1 for a movable tile on the path or selected, 1 for any other movable tile,
            // 1 plus the listener's animation value for a raised tile, and 0 otherwise.
            position.w = tile.tileState == Tile.TileState.Movable ? movableTileIsOnPathOrSelected ? -1 : 1 :
                         tile.tileState == Tile.TileState.Raised ? 1 + raisedTileListener.animationValue : 0;
            
            _tilePositionTexture.SetPixel(
                Mathf.FloorToInt(position.x),
                Mathf.FloorToInt(position.z),
                position
            );
        }
    }
    
    private void UpdateTilePositionTexture(IEnumerable<Tile> tilesToCheck)
    {
        foreach (var tile in tilesToCheck)
        {
            // Falls back to the tile's own transform and stores it, so the error is logged once
            // per tile.
            if(tile.tileTransform == null)
            {
                Debug.LogErrorFormat("tile with name {0} at coords [{1}] does not have a tileTransform assigned, doing so via the GridVisualiser component!", tile.name, tile.gridPosition);
                tile.tileTransform = tile.transform;
            }
            
            var position = (Vector4) tile.tileTransform.position;
            
            var movableTileIsOnPathOrSelected = tile.tileState != Tile.TileState.Immovable &&
                                                tile.tileState != Tile.TileState.Raised &&
                                                (tile.isOnPath || (TileSelector.Instance.selectedTile == tile &&
                                                                   InputManager.Instance.AllowInteract &&
                                                                   InputManager.Instance.IsInteracting()));
            
            var tileSize = tile.tileTransform.lossyScale.y * (movableTileIsOnPathOrSelected ? tileOnPathScale : 1);
            position.y = Remap(tileSize, 0.5f, 1, 0, 1);
            
            var animationValue = 0f;
            
            switch (tile.tileState)
            {
                case Tile.TileState.Movable:
                    animationValue = movableTileIsOnPathOrSelected ? -1 : 1;
                    break;
                
                case Tile.TileState.Raised:
                    // Takes the first non-null raise listener among the immovable tiles in the
                    // same grid cell; with none, w stays 1.
                    var raisedTileListener =
                        TileManager.Instance
                            .GetImmovableTileAtGridPosition(tile.gridPosition)
                            .Select(immovableTile => 
                                immovableTile.raiseTileListenerComponent)
                            .FirstOrDefault(listener => listener != null);

                    animationValue = raisedTileListener != null ? 1 + raisedTileListener.animationValue : 1;
                    break;
            }
            
            position.w = animationValue;
            
            _tilePositionTexture.SetPixel(
                Mathf.FloorToInt(position.x),
                Mathf.FloorToInt(position.z),
                position
            );
        }
    }
    
    /// <summary>
    /// Linear remap: with 0.5–1 mapped to 0–1, a value of 0.75 gives 0 + 0.25 × 1 / 0.5 = 0.5;
    /// values outside the input range are not clamped.
    /// </summary>
    private static float Remap(float value, float low1, float high1, float low2, float high2)
    {
        return low2 + (value - low1) * (high2 - low2) / (high1 - low1);
    }

    private void OnValidate()
    {
        // Snaps to the nearest power of two, so 1000 becomes 1024 and 600 becomes 512.
        renderTextureSize = Mathf.ClosestPowerOfTwo(renderTextureSize);
    }
}
