using UnityEngine;

/// <summary>
/// Screen-space checks of the UI.
/// </summary>
public static class UiUtil
{
    /// <summary>
    /// Whether a point in screen pixels lies within the screen.
    /// </summary>
    public static bool IsScreenPointOnScreen(Vector3 screenPoint)
    {
        return screenPoint.x >= 0f && screenPoint.x <= Screen.width && screenPoint.y >= 0f && screenPoint.y <= Screen.height;
    }
}
