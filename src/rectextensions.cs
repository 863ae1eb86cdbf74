using UnityEngine;

/// <summary>
/// Moves one side of a stretched RectTransform: SetLeft(10) puts the left edge 10 units inside
/// the parent's left edge, SetRight(10) the right edge 10 units inside the parent's right edge.
/// </summary>
public static class rectextensions
{
    public static void SetLeft(this RectTransform rt, float v)
    {
        rt.offsetMin = new Vector2(v, rt.offsetMin.y);
    }

    public static void SetRight(this RectTransform rt, float v)
    {
        rt.offsetMax = new Vector2(-v, rt.offsetMax.y);
    }
}
