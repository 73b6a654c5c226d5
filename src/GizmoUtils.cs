using UnityEngine;

// A class that wraps some of Gizmo's drawing functions to allow for a broader range of things we can draw
// This replaces a the DebugExtension class, needed to adapt with later versions of Unity, and adds a few additional features,
// as well as improving the implementation of some features.

public static class GizmoUtils
{
    /// <summary>
    /// Font size used by the DrawText and DrawTextScreenSpace overloads that take no size.
    /// </summary>
    public const int defaultFontSize = 11;

    /// <summary>
    /// One shared style that every text call reconfigures, so a returned reference changes on the
    /// next call.
    /// </summary>
    private static GUIStyle gizmoUtilStyle;
    
    #region Circles and arcs
    
    /// <summary>
    /// Draw a circle with the provided properties.
    /// </summary>
    /// <param name="position">The center of the circle in world space.</param>
    /// <param name="normal">The normal of the plane the circle lies on.</param>
    /// <param name="radius">The radius of the circle.</param>
    public static void DrawCircle(Vector3 position, Vector3 normal, float radius, int numberOfSides = 32)
    {
        // Crossing with an axis gives a direction in the circle's plane to start from. It is zero
        // when the normal lies along the x axis, hence the fallback.
        Vector3 radialDir = Vector3.Cross(normal, Vector3.left).normalized;
        if (radialDir == Vector3.zero) radialDir = Vector3.Cross(normal, Vector3.up).normalized;
        
        DrawCircle(position, normal, radialDir, radius, numberOfSides);
    }
    
    /// <summary>
    /// Draw a circle with the provided properties, and set the direction of the orientation.
    /// </summary>
    /// <param name="position">The center of the circle in world space.</param>
    /// <param name="normal">The normal of the plane the circle lies on.</param>
    /// <param name="radialDir">The direction towards the point on the edge of the circle.</param>
    /// <param name="radius">The radius of the circle.</param>
    public static void DrawCircle(Vector3 position, Vector3 normal, Vector3 radialDir, float radius, int numberOfSides = 32)
    {
        // Fewer than three sides cannot enclose an area, so nothing is drawn.
        if (numberOfSides <= 2)
        {
            Debug.LogWarning("Attempt to call DrawCircle with less than 2 sides.");
            return;
        }
        
        // A full circle is a 360 degree arc, so the arc routine does all the drawing.
        DrawCircleArc(position, normal, radialDir, radius, numberOfSides, 360.0f);
    }
    
    /// <summary>
    /// Draw an arc with radial lines going to the origin
    /// </summary>
    /// <param name="position">Start point of the arc</param>
    /// <param name="normal">Normal of the plane</param>
    /// <param name="radialDir">The radial direction</param>
    /// <param name="radius">The radius</param>
    /// <param name="numberOfSides">The steps around the arc</param>
    /// <param name="angle">Angle of the corner</param>
    public static void DrawCircleSegment(Vector3 position, Vector3 normal, Vector3 radialDir, float radius, int numberOfSides, float angle)
    {
        // Arc first, then the two radii that close it into a pie slice.
        DrawCircleArc(position, normal, radialDir, radius, numberOfSides, angle);
        DrawAngleLines(position, normal, radialDir, radius, angle);
    }

    /// <summary>
    /// Draw an arc
    /// </summary>
    /// <param name="position">Start point of the arc</param>
    /// <param name="normal">Normal of the plane</param>
    /// <param name="radialDir">The radial direction</param>
    /// <param name="radius">The radius</param>
    /// <param name="numberOfSides">The steps around the arc</param>
    /// <param name="angle">Angle of the corner</param>
    public static void DrawCircleArc(Vector3 position, Vector3 normal, Vector3 radialDir, float radius, int numberOfSides, float angle)
    {
        // The normal is normalized so the rotation axis has unit length, and radialDir only sets
        // the start direction; radius sets the length.
        normal.Normalize();
        var arcPointPos = position + radius * radialDir.normalized;
        // The arc always ends exactly at the requested angle, even when it is not a whole number
        // of steps.
        var lastArcPointPos = Quaternion.AngleAxis(angle, normal) * (arcPointPos - position) + position;

        // The step is floored to whole degrees. With 32 sides, 360 / 32 = 11.25 becomes 11, so a
        // full circle takes 32 steps to 352 degrees and the last line closes the gap to 360. It
        // takes the angle's sign, so a negative arc steps the other way.
        var circleStep = Mathf.FloorToInt(360f / numberOfSides) * (int)Mathf.Sign(angle); 
        // Number of whole steps inside the arc. For a 90 degree arc with 11 degree steps this is 8
        // segments, and the final line covers the remaining 2 degrees.
        var lastLineSegment = Mathf.FloorToInt(angle / circleStep);
        var start = circleStep;
        var lastLineStartPos = arcPointPos;
        for (int i = 0; i < lastLineSegment; ++i)
        {
            var arcLineEndPos = Quaternion.AngleAxis(start, normal) * (arcPointPos - position) + position;
            Gizmos.DrawLine(lastLineStartPos, arcLineEndPos);
            lastLineStartPos = arcLineEndPos;
            start += circleStep;
        }
        // Closing chord from the last stepped point to the exact end angle.
        Gizmos.DrawLine(lastLineStartPos, lastArcPointPos);
    }
    
    #endregion
    
    #region Arrows & Locators
    
    /// <summary>
    /// Draw an arrow from a point in a particular direction.
    /// </summary>
    /// <param name="startPoint">Starting point of the arrow.</param>
    /// <param name="vector">The direction (and magnitude) of the arrow.</param>
    /// <param name="normal">Normal of the plane.</param>
    /// <param name="arrowHeadLength">The length of the arrowhead.</param>
    public static void DrawArrowFrom(Vector3 startPoint, Vector3 vector, Vector3 normal, float arrowHeadLength)
    {
        // The vector carries both direction and length, so the shaft is exactly as long as the
        // vector.
        var endPoint = startPoint + vector;
        
        DrawArrowFromTo(startPoint, endPoint, normal, arrowHeadLength);
    }
    
    /// <summary>
    /// Draw an arrow towards a point from a particular direction.
    /// </summary>
    /// <param name="endPoint">End point of the arrow.</param>
    /// <param name="vector">The direction (and magnitude) of the arrow.</param>
    /// <param name="normal">Normal of the plane.</param>
    /// <param name="arrowHeadLength">The length of the arrowhead.</param>
    public static void DrawArrowTo(Vector3 endPoint, Vector3 vector, Vector3 normal, float arrowHeadLength)
    {
        // The tip sits on endPoint, and the shaft starts one vector length behind it.
        DrawArrowFromTo(endPoint - vector, endPoint, normal, arrowHeadLength);
    }
    
    /// <summary>
    /// Draw an arrow towards a point from a particular start point.
    /// </summary>
    /// <param name="from">The point from.</param>
    /// <param name="to">The point to (and the location of the arrow head).</param>
    /// <param name="normal">The normal of the plane.</param>
    /// <param name="arrowHeadLength">The length of the arrowhead.</param>
    public static void DrawArrowFromTo(Vector3 from, Vector3 to, Vector3 normal, float arrowHeadLength)
    {
        // The barbs are built from the unit line direction and a unit side direction in the plane
        // given by normal.
        var lineDirection = (to - from).normalized;
        // If normal is parallel to the line this cross product is zero, and both barbs then point
        // straight back along the shaft.
        var rayDirection = Vector3.Cross(normal, lineDirection).normalized;
            
        Gizmos.DrawLine(from, to);
        // Side direction minus forward direction points 45 degrees back from the tip. Both are
        // unit vectors, so each barb is arrowHeadLength times about 1.41 long; 0.2 gives about
        // 0.28.
        Gizmos.DrawRay(to, arrowHeadLength * (rayDirection - lineDirection));
        Gizmos.DrawRay(to, arrowHeadLength * (-rayDirection - lineDirection));
    }
    
    #endregion
    
    #region Shapes
    
    /// <summary>
    /// Draw a rectangle oriented in 3D using the provided reference data.
    /// </summary>
    /// <param name="position">The position of the center of the rectangle.</param>
    /// <param name="width">The width of the rectangle.</param>
    /// <param name="height">The height of the rectangle.</param>
    /// <param name="normal">The normal direction of the rectangle (think which way the rectangle 'faces').</param>
    /// <param name="heightDirection">The direction of the height of the rectangle.</param>
    public static void DrawRectangle(Vector3 position, float width, float height, Vector3 normal, Vector3 heightDirection)
    {
        // Only directions matter here; width and height carry the size.
        heightDirection.Normalize();
        normal.Normalize();
        
        // This is unit length only when normal and heightDirection are perpendicular; otherwise
        // the drawn width shrinks.
        Vector3 widthDirection = Vector3.Cross(normal, heightDirection);
        Vector3 halfWidth = 0.5f * width * widthDirection;
        Vector3 halfHeight = 0.5f * height * heightDirection;

        Vector3 topLeft = position - halfWidth + halfHeight;
        Vector3 bottomLeft = position - halfWidth - halfHeight;
        Vector3 topRight = position + halfWidth + halfHeight;
        Vector3 bottomRight = position + halfWidth - halfHeight;
      
        Gizmos.DrawLine(topLeft, topRight);
        Gizmos.DrawLine(topLeft, bottomLeft);
        Gizmos.DrawLine(topRight, bottomRight);
        Gizmos.DrawLine(bottomLeft, bottomRight);
    }

    /// <summary>
    /// The corners are bottomLeft, bottomLeft + width, bottomLeft + width + height and bottomLeft +
    /// height. Width and height are full edge vectors, so they need not be axis aligned or unit
    /// length.
    /// </summary>
    public static void DrawRectangle(Vector3 bottomLeft, Vector3 width, Vector3 height)
    {
        // Draws a rectangle pointing up with the bottom left corner being bottomLeft. Width and height define the dimensions.
        Gizmos.DrawLine(bottomLeft, bottomLeft + width);
        Gizmos.DrawLine(bottomLeft + width, bottomLeft + width + height);
        Gizmos.DrawLine(bottomLeft + height, bottomLeft + width + height);
        Gizmos.DrawLine(bottomLeft, bottomLeft + height);
    }
    
    #endregion

    #region Angle
    
    /// <summary>
    /// Draws the two radii from the centre to the start and to the end of an arc of the given
    /// angle.
    /// </summary>
    private static void DrawAngleLines(Vector3 position, Vector3 normal, Vector3 radialDir, float radius, float angle)
    {
        var arcPointPos = position + radius * radialDir.normalized;
        var arcPointEndPos = Quaternion.AngleAxis(angle, normal) * (arcPointPos - position) + position;
        Gizmos.DrawLine(arcPointPos, position);
        Gizmos.DrawLine(arcPointEndPos, position);
    }

    /// <summary>
    /// Draw a angle (arc) from the current position
    /// </summary>
    /// <param name="position">Origin of arc</param>
    /// <param name="normal">Normal of the plane</param>
    /// <param name="radialDir">The radial direction towards the edge of the arc.</param>
    /// <param name="radius">Radius from the origin to the edge of the arc.</param>
    /// <param name="angle">Angle of the arc.</param>
    /// <param name="arrowRadius">Modifier of the radius of the arrowhead.</param>
    public static void DrawAngle(Vector3 position, Vector3 normal, Vector3 radialDir, float radius, float angle, float arrowRadius = 0.3f, float arrowHeadLength = 0.0f)
    {
        // The radii use the full radius. The arc and the arrow head are drawn at radius *
        // arrowRadius, so radius 2 with the default 0.3 puts the arc at 0.6.
        DrawAngleLines(position, normal, radialDir, radius, angle);
        
        // Calculate the angle arrow head.
        DrawCircleArc(position, normal, radialDir, radius*arrowRadius, 32, angle);
        
        // Calculate the angle arrow-head
        var from = position + radius * arrowRadius * radialDir.normalized;
        // End point of the inner arc, where the arrow head is drawn.
        var to = Quaternion.AngleAxis(angle, normal) * (from - position) + position;
        
        // The tangent at the arc's end, flipped by the sign of the angle so it follows the sweep
        // direction.
        var clockwise = Mathf.Sign(angle) * Vector3.Cross(normal, (to - position).normalized);
        // Turned 45 degrees about the normal to give the barb's slant.
        var arrowStart = Quaternion.AngleAxis(45f, normal) * clockwise;
        
        // The barb is arrowHeadLength * radius long. With the default arrowHeadLength of 0 it has
        // zero length.
        Gizmos.DrawLine(to, to + arrowHeadLength * radius * arrowStart);
    }

    /// <summary>
    /// Draw a angle (arc) pointing the middle of the arc.
    /// </summary>
    /// <param name="position">Origin of arc</param>
    /// <param name="normal">Normal of the plane</param>
    /// <param name="radialDir">The radial direction towards the edge of the arc.</param>
    /// <param name="radius">Radius from the origin to the edge of the arc.</param>
    /// <param name="angle">Angle of the arc.</param>
    /// <param name="arrowRadius">Modifier of the radius of the arrowhead.</param>
    public static void DrawCenteredAngle(Vector3 position, Vector3 normal, Vector3 radialDir, float radius, float angle, float arrowRadius = 0.3f, float arrowHeadLength = 0.1f)
    {
        // Calculate the radial direction pointing half the angle.
        var arcPointMiddlePos = position + radius * radialDir.normalized;
        // Point rotated back by half the angle, so the radii and the arc drawn next lie
        // symmetrically around radialDir.
        var middleDir = Quaternion.AngleAxis(-angle/2, normal) * (arcPointMiddlePos - position) + position;

        // Converts the rotated point back into a direction relative to the centre.
        DrawAngleLines(position, normal, middleDir - position, radius, angle);
        
        // Calculate the angle arrow head.
        DrawCircleArc(position, normal, middleDir - position, radius*arrowRadius, 32, angle);
        
        // Calculate the angle arrow-head
        var from = position + radius * arrowRadius * (middleDir - position).normalized;
        var to = Quaternion.AngleAxis(angle, normal) * (from - position) + position;
        
        var clockwise = Mathf.Sign(angle) * Vector3.Cross(normal, (to - position).normalized);
        var arrowStart = Quaternion.AngleAxis(45f, normal) * clockwise;
        // Same barb as DrawAngle, placed at the end of the inner arc.
        Gizmos.DrawLine(to, to + arrowHeadLength * radius * arrowStart);
    }
    
    #endregion

    #region Text

    /// <summary>
    /// Draw some world-space string text without specifying the desired colour.
    /// </summary>
    /// <param name="text">The strings to print</param>
    /// <param name="worldPos">The 3D world-position to anchor the text box to</param>
    public static void DrawText(string text, Vector3 worldPos)
    {
        // The current Gizmos colour is used so the text matches the surrounding gizmos.
        var style = TextStyleFormat(Gizmos.color, defaultFontSize);
        DrawText(text, worldPos, style);
    }

    /// <summary>
    /// Draw some world-space string text with added parameters
    /// </summary>
    /// <param name="text">The strings to print</param>
    /// <param name="worldPos">The 3D world-position to anchor the text box to</param>
    /// <param name="colour">Font colour</param>
    /// <param name="fontSize">Font size</param>
    public static void DrawText(string text, Vector3 worldPos, Color colour, int fontSize)
    {
        var style = TextStyleFormat(colour, fontSize);
        DrawText(text, worldPos, style);
    }

    /// <summary>
    /// Draw some world-space string text with added parameters
    /// </summary>
    /// <param name="text">The strings to print</param>
    /// <param name="worldPos">The 3D world-position to anchor the text box to</param>
    /// <param name="style">GUIStyle used for the string</param>
    public static void DrawText(string text, Vector3 worldPos, GUIStyle style)
    {
    }

    /// <summary>
    /// Draw some screen-space string text at the specified position
    /// </summary>
    /// <param name="text">the string to print</param>
    /// <param name="screenPos">The 2D screen-space position to anchor the text box to</param>
    public static void DrawTextScreenSpace(string text, Vector2 screenPos)
    {
        var style = TextStyleFormat(Gizmos.color, defaultFontSize);
        DrawTextScreenSpace(text, screenPos, style);
    }

    /// <summary>
    /// Draw some screen-space string text at the specified position, using the addtional arguments
    /// </summary>
    /// <param name="text">The strings to print</param>
    /// <param name="colour">Font colour</param>
    /// <param name="screenPos">The 2D screen-space position to anchor the text box to</param>
    /// <param name="fontSize">Font size</param>
    public static void DrawTextScreenSpace(string text, Vector2 screenPos, Color colour, int fontSize)
    {
        var style = TextStyleFormat(colour, fontSize);
        DrawTextScreenSpace(text, screenPos, style);
    }

    /// <summary>
    /// Draw some screen-space string text at the specified position, using the addtional arguments
    /// </summary>
    /// <param name="text">The strings to print</param>
    /// <param name="screenPos">The 2D screen-space position to anchor the text box to</param>
    /// <param name="style">GUIStyle used for the string</param>
    public static void DrawTextScreenSpace(string text, Vector2 screenPos, GUIStyle style)
    {
    }
    #endregion
    
    /// <summary>
    /// Draw a locator with default settings. Cross at origin and cube of 0.5 * size.
    /// </summary>
    /// <param name="position">Center of the locator.</param>
    /// <param name="size">Size of the locator.</param>
    public static void DrawLocator(Vector3 position, float size = 1.0f)
    {
        // Each cross arm is size long, and the cube edge is a quarter of size, so size 1 gives a
        // 0.25 cube.
        float halfSize = size * 0.5f;
        float quarterSize = halfSize * 0.5f;
        // The caller's gizmo colour is saved and restored, so drawing a locator leaves
        // Gizmos.color unchanged.
        Color c = Gizmos.color;
        Gizmos.color = Color.green;
        // The cross lies in the world XY plane only, with no z arm.
        Gizmos.DrawLine(position + Vector3.down * halfSize, position + Vector3.up * halfSize);
        Gizmos.DrawLine(position + Vector3.right * halfSize, position + Vector3.left * halfSize);
        
        // The cube keeps the caller's colour at half alpha.
        Gizmos.color = new Color(c.r, c.g, c.b, 0.5f);
        Gizmos.DrawCube(position, new Vector3(quarterSize, quarterSize, quarterSize));
        Gizmos.color = c;
    }
    
    /// <summary>
    /// The same GUIStyle instance is returned on every call, with colour, size and alignment
    /// overwritten each time.
    /// </summary>
    private static GUIStyle TextStyleFormat(Color colour, int fontSize){
        
        if (gizmoUtilStyle == null)
        {
            gizmoUtilStyle = new GUIStyle();
        }
        
        gizmoUtilStyle.normal.textColor = colour;
        gizmoUtilStyle.fontSize = fontSize;
        gizmoUtilStyle.alignment = TextAnchor.UpperLeft;

        return gizmoUtilStyle;
    }
    
}
