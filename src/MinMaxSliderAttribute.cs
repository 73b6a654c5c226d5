using UnityEngine;

/// <summary>
/// Marks a Vector2 field as a range, with x as the low end and y as the high end, both kept
/// within min and max.
/// </summary>
public class MinMaxSliderAttribute : PropertyAttribute
{
    public readonly float min;
    public readonly float max;

    public MinMaxSliderAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
