/*
 * Builds a visual mesh of the tile grid from two parts: an obstacle mesh generated on the GPU by
 * the "ComputeObstacleVis" compute kernel, and a flat floor mesh built on the CPU. The two are
 * combined into one two-submesh mesh on the attached MeshFilter. Each time TileManager reports
 * settled tiles, and once shortly after Start, tile state is encoded into a point-filtered
 * texture, with the prior contents kept in a second texture. The mesh is rebuilt only when a pixel
 * changed. With lerpTime above zero, a coroutine rebuilds it every frame and passes a time value
 * rising to 1 to the kernel along with both textures. Textures and GPU buffers are created on
 * first use and released in OnDestroy.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class ObstacleMeshCreator : MonoBehaviour
{
    //REFERENCES
    public ComputeShader computeShader;

    // Used by compute shader
    [Range(1, 32)] public int scaleMultiplier = 7;
    [Range(0.001f, 1f)] public float offset = 0.5f;

    /// <summary>
    /// Sent to the shader as "NodeHeight" only in CreateBuffers, so edits after the first build do
    /// not reach the kernel.
    /// </summary>
    [Range(0f, 2f)] public float obstacleMeshHeight = 0.1f;

    // Used for lerping (animation when level is first loaded) 
    [Range(0f, 2f)] public float lerpTime;

    /// <summary>
    /// Covers x and z from 0 to 15 and y from 0 to 1.
    /// </summary>
    private readonly Bounds _defaultBounds = new Bounds(new Vector3(7.5f, .5f, 7.5f), new Vector3(15, 1, 15));

    //private variables
    private MeshFilter _meshFilter;
    private Mesh _obstacleMesh;
    private Mesh _floorMesh;
    private Mesh _combinedMesh;

    private TileManager _tileManager;

    private Texture2D _tilemapData;
    /// <summary>
    /// Holds the tile data from before the latest UpdateTilemapTexture call; the kernel reads it
    /// together with _tilemapData.
    /// </summary>
    private Texture2D _prevTilemapData;

    private bool _buffersReady;

    private Vector3[] _floorMeshVertices;
    private int[] _floorMeshTriangles;

    // Data used by compute shader
    private int _kernelIndex;
    private uint _threadGroupSizeX;
    private uint _threadGroupSizeY;
    private int _threadGroupsX;
    private int _threadGroupsY;

    private ComputeBuffer _obstacleTriangleBuffer;
    private ComputeBuffer _obstacleTriCountBuffer;

    /// <summary>
    /// Three Vector3 values of three 4-byte floats each, matching the Triangle layout; this is the
    /// append buffer's stride.
    /// </summary>
    private const int TriangleSize = 36;

    /// <summary>
    /// Instances are filled only by ComputeBuffer.GetData, so the field order must match the GPU
    /// triangle layout. The indexer returns _a for 0, _b for 1 and _c for any other index.
    /// </summary>
    private readonly struct Triangle
    {
        private readonly Vector3 _a;
        private readonly Vector3 _b;
        private readonly Vector3 _c;

        private Triangle(Vector3 a, Vector3 b, Vector3 c)
        {
            _a = a;
            _b = b;
            _c = c;
        }

        public Vector3 this[int i] => i switch
        {
            0 => _a,
            1 => _b,
            _ => _c
        };
    }

    private void Start()
    {
        // 32-bit indices let the mesh hold more than 65,535 vertices. The floor mesh keeps the
        // default format.
        _obstacleMesh = new Mesh { name = "Obstacle Mesh", indexFormat = IndexFormat.UInt32 };
        _obstacleMesh.MarkDynamic();
        _floorMesh = new Mesh { name = "Floor Mesh" };
        _floorMesh.MarkDynamic();
        _combinedMesh = new Mesh
        {
            name = "Obstacle Visualisation Mesh",
            subMeshCount = 2,
            indexFormat = IndexFormat.UInt32
        };
        _combinedMesh.MarkDynamic();
        _combinedMesh.RecalculateBounds();
        _combinedMesh.RecalculateNormals();
        _meshFilter = GetComponent<MeshFilter>();
        _meshFilter.mesh = _combinedMesh;
        _tileManager = TileManager.Instance;
        _tileManager.CheckTilesAreSettled += OnTilesAreSettled;
        // The first build runs 0.125 s after Start, through the same path as a settled event.
        Invoke(nameof(InitialiseMesh), .125f);
    }

    private void InitialiseMesh()
    {
        OnTilesAreSettled(true);
    }

    private void OnTilesAreSettled(bool settled)
    {
        if (!settled) return;

        if (lerpTime > 0)
        {
            // Stopping first makes a new event restart the animation from time 0 instead of
            // running two lerps at once.
            StopAllCoroutines();
            StartCoroutine(LerpObstacleMesh());
        }
        else
        {
            if (!_buffersReady)
            {
                CreateBuffers();
                _buffersReady = true;
            }
            UpdateTilemapTexture(out var changed);
            // Without animation the mesh goes straight to its final state, time 1.
            if (changed) UpdateMesh(1);
        }
    }

    private void UpdateMesh(float time)
    {
        GenerateObstacleMesh(time);
        GenerateFloorMesh();
        CombineMeshes();
    }

    private IEnumerator LerpObstacleMesh()
    {
        float t = 0;
        if (!_buffersReady)
        {
            CreateBuffers();
            _buffersReady = true;
        }
        UpdateTilemapTexture(out var changed);
        if (!changed) yield return null;
        // t grows by deltaTime / lerpTime. For example, lerpTime 0.5 at 60 fps adds about 0.033
        // per frame, so about 30 frames.
        while (t < 1)
        {
            t += Time.deltaTime / lerpTime;
            UpdateMesh(t);
            yield return new WaitForEndOfFrame();
        }
        // The last loop step can pass a value above 1, such as 1.02; this call leaves the mesh at
        // exactly 1.
        UpdateMesh(1);
    }

    private void GenerateFloorMesh()
    {
        // Arrays are sized for every cell, but only cells with green 0 get a quad. Unfilled tail
        // entries stay zero, so they index vertex 0 and form zero-area triangles.
        _floorMeshVertices = new Vector3[_tileManager.gridSize.x * _tileManager.gridSize.y * 4];
        _floorMeshTriangles = new int[_tileManager.gridSize.x * _tileManager.gridSize.y * 6];
        int vOffset = 0, tOffset = 0;
        _floorMesh.Clear();
        for (var i = 0; i < _tileManager.gridSize.x; i++)
            for (var j = 0; j < _tileManager.gridSize.y; j++)
            {
                var pixel = _tilemapData.GetPixel(i, j);
                // Green above 0 marks a hollow "other" tile, which gets no floor quad.
                if (pixel.g > 0) continue;
                // Quad corners are (i,j), (i,j+1), (i+1,j) and (i+1,j+1), with triangles (0,1,2)
                // and (2,1,3). The first quad's indices are 0,1,2,2,1,3.
                _floorMeshVertices[vOffset] = new Vector3(i, 0, j);
                _floorMeshVertices[vOffset + 1] = new Vector3(i, 0, j + 1);
                _floorMeshVertices[vOffset + 2] = new Vector3(i + 1, 0, j);
                _floorMeshVertices[vOffset + 3] = new Vector3(i + 1, 0, j + 1);
                _floorMeshTriangles[tOffset] = vOffset;
                _floorMeshTriangles[tOffset + 1] = _floorMeshTriangles[tOffset + 4] = vOffset + 1;
                _floorMeshTriangles[tOffset + 2] = _floorMeshTriangles[tOffset + 3] = vOffset + 2;
                _floorMeshTriangles[tOffset + 5] = vOffset + 3;
                vOffset += 4;
                tOffset += 6;
            }

        _floorMesh.vertices = _floorMeshVertices;
        _floorMesh.triangles = _floorMeshTriangles;
    }

    private void GenerateObstacleMesh(float time)
    {
        computeShader.SetFloat("Time", time);
        computeShader.SetTexture(_kernelIndex, "PrevTilemapData", _prevTilemapData);
        computeShader.SetTexture(_kernelIndex, "TilemapData", _tilemapData);

        // Resetting the append counter makes each dispatch start from an empty buffer; otherwise
        // triangles would pile up across builds.
        _obstacleTriangleBuffer.SetCounterValue(0);
        computeShader.Dispatch(_kernelIndex, _threadGroupsX, _threadGroupsY, 1);

        ConstructMeshFromBuffers(ref _obstacleMesh, _obstacleTriangleBuffer, _obstacleTriCountBuffer);
    }

    private void CombineMeshes()
    {
        CombineInstance[] combineInstance = new CombineInstance[2];
        combineInstance[0].mesh = _obstacleMesh;
        combineInstance[1].mesh = _floorMesh;
        // With mergeSubMeshes false, the obstacle mesh becomes submesh 0 and the floor submesh 1.
        // With useMatrices false, no transforms are applied.
        _combinedMesh.CombineMeshes(combineInstance, false, false, false);
        _combinedMesh.bounds = _defaultBounds;
        _combinedMesh.RecalculateNormals();
        _combinedMesh.RecalculateBounds();
    }

    private static void ConstructMeshFromBuffers(ref Mesh mesh, ComputeBuffer triangleBuffer, ComputeBuffer countBuffer)
    {
        mesh.Clear();
        // CopyCount writes the append buffer's hidden counter into countBuffer, and GetData reads
        // it back to the CPU, waiting for the GPU.
        ComputeBuffer.CopyCount(triangleBuffer, countBuffer, 0);
        int[] countArray = { 0 };
        countBuffer.GetData(countArray);
        int triangleCount = countArray[0];
        Triangle[] triangles = new Triangle[triangleCount];
        triangleBuffer.GetData(triangles, 0, 0, triangleCount);
        // Each triangle gets its own three vertices, with indices 0 to 3n-1 in order; triangle 2
        // uses vertices 6, 7 and 8. Because no vertex is shared, RecalculateNormals gives flat
        // faces.
        Vector3[] vertices = new Vector3[triangles.Length * 3];
        int[] indices = new int[triangles.Length * 3];
        for (var i = 0; i < triangles.Length; i++)
        {
            for (var j = 0; j < 3; j++)
            {
                indices[i * 3 + j] = i * 3 + j;
                vertices[i * 3 + j] = triangles[i][j];
            }
        }

        mesh.vertices = vertices;
        mesh.triangles = indices;
    }

    private void UpdateTilemapTexture(out bool tilemapChanged)
    {
        // The copy must come first so the previous texture holds the state before this update.
        _prevTilemapData.SetPixels(_tilemapData.GetPixels());
        _prevTilemapData.Apply(false);

        int width = _tilemapData.width;
        // The width is used for both axes, so the grid is treated as square.
        Color[][] newTilemapData = new Color[width][];
        for (int i = 0; i < width; i++)
        {
            newTilemapData[i] = new Color[width];
        }

        // Clear pixels
        for (int i = 0; i < width * width; i++)
        {
            // i % width is x and i / width is y. With width 15, i = 17 maps to (2,1).
            newTilemapData[i % width][i / width] = Color.black;
        }

        // Setup "other" tiles
        var otherTiles = _tileManager.immovableTiles.Where(tile => tile.tileType == ImmovableTile.TileType.Other);

        foreach (var currentTile in otherTiles)
        {
            // Channel meaning: green 1 for hollow "other" tiles, blue 1 for "other" tiles that
            // draw no obstacle mesh, red 1 for immovable tiles. An all-black pixel is plain floor.
            newTilemapData[currentTile.startCoords.x][currentTile.startCoords.y].g = currentTile.isHollow ? 1.0f : 0;
            newTilemapData[currentTile.startCoords.x][currentTile.startCoords.y].b = currentTile.drawObstacleMesh ? 0 : 1.0f;
        }

        // This filter reads the blue values written above, so "other" tiles must be encoded first.
        // Cells with blue 1 are never marked red.
        var immovableTiles = _tileManager.allTiles.Where(tile =>
                tile.tileState == Tile.TileState.Immovable && tile.GetComponent<EndOfLevelInteractable>() is null &&
                tile is not PortalTile && tile.drawObstacleMeshWhenLocked &&
                newTilemapData[(int)tile.gridPosition.x][(int)tile.gridPosition.z].b < 1)
            .ToList();

        foreach (var tile in immovableTiles)
        {
            // Grid coordinates are cast to int, which truncates toward zero.
            newTilemapData[(int)tile.gridPosition.x][(int)tile.gridPosition.z].r = 1;
        }

        // Apply new texture data only if different
        tilemapChanged = false;
        // Only differing pixels are written, and Apply and the global texture update happen only
        // when at least one differs.
        for (int i = 0; i < width * width; i++)
        {
            Color prevPixel = _prevTilemapData.GetPixel(i % width, i / width);
            Color newPixel = newTilemapData[i % width][i / width];

            if (prevPixel == newPixel) continue;
            tilemapChanged = true;
            _tilemapData.SetPixel(i % width, i / width, newPixel);
        }

        if (tilemapChanged)
        {
            _tilemapData.Apply(false);
            Shader.SetGlobalTexture("TilemapData", _tilemapData);
        }
    }

    private void CreateBuffers()
    {
        // Both textures use RGBAHalf in linear space, without mipmaps. Point filtering keeps one
        // value per tile with no blending between neighbours.
        _tilemapData = new Texture2D(_tileManager.gridSize.x, _tileManager.gridSize.y, TextureFormat.RGBAHalf,
            false, true) { filterMode = FilterMode.Point };
        _prevTilemapData = new Texture2D(_tileManager.gridSize.x, _tileManager.gridSize.y, TextureFormat.RGBAHalf,
            false, true) { filterMode = FilterMode.Point };

        int tilesInRow = _tileManager.gridSize.x;
        int nodesInRow = tilesInRow * scaleMultiplier;

        _kernelIndex = computeShader.FindKernel("ComputeObstacleVis");
        computeShader.GetKernelThreadGroupSizes(_kernelIndex, out _threadGroupSizeX, out _threadGroupSizeY, out uint _);
        // Ceiling division. For example, 15 tiles × 7 gives 105 nodes, and with a group size of 8
        // that is (105 + 7) / 8 = 14 groups.
        _threadGroupsX = (int)(((long)nodesInRow + (_threadGroupSizeX - 1)) / _threadGroupSizeX);
        _threadGroupsY = (int)(((long)nodesInRow + (_threadGroupSizeY - 1)) / _threadGroupSizeY);

        // Room for 16 triangles per node. For example, 105 × 105 × 16 = 176,400 triangles, or
        // 6,350,400 bytes at 36 bytes each.
        int numTriangles = nodesInRow * nodesInRow * 16;

        _obstacleTriangleBuffer = new ComputeBuffer(numTriangles, TriangleSize, ComputeBufferType.Append);
        _obstacleTriCountBuffer = new ComputeBuffer(1, 4, ComputeBufferType.Counter);
        computeShader.SetBuffer(_kernelIndex, "ObstacleTriangles", _obstacleTriangleBuffer);

        // Set constants in the compute shader
        computeShader.SetFloat("NodeHeight", obstacleMeshHeight);
        // One node's width in tile units, such as 1/7 for scaleMultiplier 7.
        computeShader.SetFloat("SquareSize", 1f / scaleMultiplier);
        computeShader.SetFloat("Offset", offset);
        computeShader.SetFloat("TilesPerAxis", tilesInRow);
        computeShader.SetFloat("NodesPerAxis", nodesInRow);
    }

    void OnDestroy()
    {
        if (_tileManager != null) _tileManager.CheckTilesAreSettled -= OnTilesAreSettled;
        Destroy(_floorMesh);
        Destroy(_obstacleMesh);
        Destroy(_combinedMesh);
        ReleaseBuffers();
    }

    public Color GetTilemapDataAtWorldCoords(Vector3 worldPosition)
    {
        // After the half-unit shift, dividing by the width gives texture coordinates. With width
        // 15, world (4, y, 3) becomes (3.5/15, 2.5/15), the centre of texel (3,2). This needs
        // CreateBuffers to have run first.
        worldPosition -= Vector3.one / 2;
        Vector2 tilemapCoords = new Vector2(worldPosition.x, worldPosition.z) /
                                _tilemapData.width;
        return _tilemapData.GetPixelBilinear(tilemapCoords.x, tilemapCoords.y);
    }

    private void ReleaseBuffers()
    {
        // Both buffers are created together, so checking one is enough.
        if (_obstacleTriangleBuffer is null) return;
        _obstacleTriangleBuffer.Release();
        _obstacleTriCountBuffer.Release();
    }
}
