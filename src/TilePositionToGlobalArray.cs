/*
 * Uploads a set of world positions to shaders each frame as the global Vector4 array named by
 * arrayProperty, with its count under arrayLengthProperty. The set holds the assigned transforms
 * plus, for each tileCoordsToParse entry, the tile at those initial coordinates and its ghost,
 * each with an offset. It is built on the first Update, which uploads nothing, and is never
 * rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TilePositionToGlobalArray : MonoBehaviour
{
    public string arrayProperty = "LightPositionArray";
    public string arrayLengthProperty = "LightPositionArrayLength";

    public List<TileCoordData> tileCoordsToParse = new List<TileCoordData>();
    public List<RuntimeTransformData> transformsToParse = new List<RuntimeTransformData>();
    private readonly List<RuntimeTransformData> _runtimeTransformData = new List<RuntimeTransformData>();

    private bool initialized;

    [System.Serializable]
    public class TileCoordData
    {
        public string name;
        public Vector2Int coords;
        public Vector3 offset;
    }

    [System.Serializable]
    public class RuntimeTransformData
    {
        public Transform transform;
        public Vector3 offset;

        public RuntimeTransformData(Transform t, Vector3 o)
        {
            transform = t;
            offset = o;
        }
    }

    private void Initialize()
    {
        if (transformsToParse.Count > 0)
            _runtimeTransformData.AddRange(transformsToParse);

        // Coordinates with no tile are skipped. A found tile's ghost, if any, is added too with
        // the same offset.
        for (int i = 0; i < tileCoordsToParse.Count; i++)
        {
            Tile tileToParse = TileManager.Instance.allTiles.FirstOrDefault(tile => tile.initialCoordinates == tileCoordsToParse[i].coords);
            if (tileToParse != null)
            {
                _runtimeTransformData.Add(new RuntimeTransformData(tileToParse.transform, tileCoordsToParse[i].offset));
                if (tileToParse.ghostTile != null)
                {
                    _runtimeTransformData.Add(new RuntimeTransformData(tileToParse.ghostTile.transform, tileCoordsToParse[i].offset));
                }
            }
        }
        initialized = true;
    }

    void Update()
    {
        if (!initialized)
        {
            Initialize();
            return;
        }
        // With nothing collected, no globals are set, so shaders keep whatever values were set
        // last.
        if (_runtimeTransformData.Count > 0)
        {
            Vector4[] positions = new Vector4[_runtimeTransformData.Count];

            for (int i = 0; i < positions.Length; i++)
            {
                var runtimeTransform = _runtimeTransformData[i];
                var t = runtimeTransform.transform;
                var offset = runtimeTransform.offset;
                var pos = t.position;
                // The offset is added along world axes, not rotated by the transform. w carries
                // lossyScale.y while the object is active in the hierarchy and 0 otherwise; e.g.
                // an active tile at (2, 0, 3) with offset (0, 1, 0) and scale y 1.5 gives (2, 1,
                // 3, 1.5).
                positions[i].x = pos.x + offset.x;
                positions[i].y = pos.y + offset.y;
                positions[i].z = pos.z + offset.z;
                positions[i].w = t.gameObject.activeInHierarchy ? t.lossyScale.y : 0;
            }

            Shader.SetGlobalVectorArray(arrayProperty, positions);
            Shader.SetGlobalInt(arrayLengthProperty, _runtimeTransformData.Count);
        }
    }
}
