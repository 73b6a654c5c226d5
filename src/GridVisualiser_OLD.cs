/*
 * Each time its object is rendered, the first instance pushes three colours from PostProcessing
 * into the floor material that has a _CameraClear property. It also uploads a global array with
 * two entries per tile: one for the tile itself and one for its ghost tile. Start claims the
 * static instance and finds the material index. OnWillRenderObject then runs both updates, for the
 * claiming instance only.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridVisualiser_OLD : MonoBehaviour
{
    /// <summary>
    /// The first instance to start claims this. Later instances skip the rest of Start and do
    /// nothing when rendered.
    /// </summary>
    public static GridVisualiser_OLD instance;
    
    /// <summary>
    /// Cleared and rebuilt on every render, so it only ever holds the current frame's entries.
    /// </summary>
    private readonly List<Vector4> _tilePositions = new List<Vector4>();
    private static readonly int TilePositionsShaderParam = Shader.PropertyToID("PositionArray");
    private static readonly int TilePositionsLengthShaderParam = Shader.PropertyToID("PositionArrayLength");

    private static readonly int CameraClearShaderParam = Shader.PropertyToID("_CameraClear");
    private static readonly int GridVisualisationShaderParam = Shader.PropertyToID("_GridVisualisation");
    private static readonly int BackgroundShaderParam = Shader.PropertyToID("_Background");

    private TileManager _tileManager;
    
    private MeshRenderer _meshRenderer;
    private int _materialIndex;

    private Vector2 _positionOnScreen;

    private void Start()
    {
        if (instance != null)
            return;
        instance = this;
        
        GetFloorMaterialIndex();
        _tileManager = TileManager.Instance;
        
        // Sets the global array to 1023 entries on first use; Unity keeps a global array's first
        // size, so later uploads fit at most 1023 entries, which is 511 tiles.
        Shader.SetGlobalVectorArray(TilePositionsShaderParam, new Vector4[1023]);
    }
    
    private void GetFloorMaterialIndex()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        // Stays -1 when no material has _CameraClear, and UpdateMaterialColors then does nothing.
        _materialIndex = -1;
        
        for (int i = 0; i < _meshRenderer.materials.Length; i++)
        {
            if (!_meshRenderer.materials[i].HasProperty(CameraClearShaderParam))
                continue;
            
            _materialIndex = i;
            break;
        }
    }

    private float _prevOpacity;
    
    // Called every time the background is rendered (aka every frame)
    private void OnWillRenderObject()
    {
        // Instances that did not claim the singleton in Start skip all work here.
        if (instance != this)
            return;
        UpdateMaterialColors();
        UpdateTilePositions();
    }

    private void UpdateMaterialColors()
    {
        if(PostProcessing.Instance == null || _materialIndex < 0)
            return;
        
        _meshRenderer.materials[_materialIndex].SetColor(
            CameraClearShaderParam, 
            PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Frame)
        );
        _meshRenderer.materials[_materialIndex].SetColor(
            GridVisualisationShaderParam,
            PostProcessing.GetColorChannel(PostProcessing.ColorChannel.GridVisualisation)
        );
        _meshRenderer.materials[_materialIndex].SetColor(
            BackgroundShaderParam,
            PostProcessing.GetColorChannel(PostProcessing.ColorChannel.Background)
        );
    }
    
    private void UpdateTilePositions()
    {
        _tilePositions.Clear();
        foreach (var tile in _tileManager.allTiles)
        {
            if(tile == tile is PortalTile) continue;
            
            var pos = (Vector4) tile.tileTransform.position;
            var tileSize = tile.tileTransform.lossyScale.y;
            // y holds the raw height scale, not a remapped value.
            pos.y = tileSize;
            
            // w is 1 for movable tiles and 0 for all others.
            pos.w = 0;

            if (tile.tileState == Tile.TileState.Movable)
            {
                pos.w = 1;
            }
            _tilePositions.Add(pos);
            
            tileSize = tile.ghostTile.tileTransform.lossyScale.y;
            
            // Converting a Vector3 to a Vector4 sets w to 0, so ghost entries always carry 0 in w.
            pos = tile.ghostTile.tileTransform.position;
            pos.y = tileSize;

            _tilePositions.Add(pos);
        }

        // This is the index of the last entry, not the count. With no tiles it is -1, and the
        // array is left as it was, since an empty array cannot be set.
        Shader.SetGlobalInt(TilePositionsLengthShaderParam, _tilePositions.Count - 1);
        if (_tilePositions.Count > 0)
            Shader.SetGlobalVectorArray(TilePositionsShaderParam, _tilePositions.ToArray());
    }
}
