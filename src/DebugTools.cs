using UnityEngine;

public enum AnchorPresets
{
    TopLeft,
    TopCenter,
    TopRight,

    MiddleLeft,
    MiddleCenter,
    MiddleRight,

    BottomLeft,
    BottonCenter,
    BottomRight,
    BottomStretch,

    VertStretchLeft,
    VertStretchRight,
    VertStretchCenter,

    HorStretchTop,
    HorStretchMiddle,
    HorStretchBottom,

    StretchAll
}

public interface IDebugDrawing
{
    void Draw();
}

/// <summary>
/// None comes first, so it is the default (0) for an unset MessageType field.
/// </summary>
public enum MessageType
{
    None,
    Info,
    Warning,
    Error,
}
