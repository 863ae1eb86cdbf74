using UnityEngine;

/// <summary>
/// Gives the size in pixels of a canvas; the screens use it to follow the orientation.
/// </summary>
public class thezoom : MonoBehaviour
{
    public Vector2 getcanvasxetents(Canvas c)
    {
        return new Vector2(c.pixelRect.width, c.pixelRect.height);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
