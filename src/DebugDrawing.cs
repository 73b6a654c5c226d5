/*
 * Plain data structs for debug shapes, all implementing IDebugDrawing: spheres, filled rectangles
 * with outlines, polygons, dotted lines and dotted wire cubes. Each struct holds colour and
 * geometry fields, and every Draw method here has an empty body.
 */
using UnityEngine;

#region SPHERES

public struct SphereDrawing : IDebugDrawing
{
    public Color Color;
    public float Radius;
    public Vector3 Center;

    public void Draw()
    {
    }
}

#endregion

#region MESHES

public struct RectangleWithOutlineDrawing : IDebugDrawing
{
    public Color FaceColor, OutlineColor;
    public Vector3[] Verts;
        

    public void Draw()
    {
    }
}
    

public struct PolygonDrawing : IDebugDrawing
{
    public Color Color;
    public Vector3[] Verts;

    public void Draw()
    {
    }
}

#endregion

#region DOTTED

public struct DottedLineDrawing : IDebugDrawing
{
    public Color Color;
    public Vector3 Start;
    public Vector3 End;
    public float GapSize;
    
    public void Draw()
    {
    }
}

public struct DottedWireCubeDrawing : IDebugDrawing
{
    public Color Color;
    public Vector3 Center;
    public Vector3 Size;
    public float GapSize;
    
    public void Draw()
    {
    }
}

#endregion
