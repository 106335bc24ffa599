/*
 * Holds colours as public static fields, not constants or readonly values, so code that assigns
 * one changes it for everything that reads it afterwards.
 */
using UnityEngine;

/// <summary>
/// The colours the lobby's buttons and progress bars share.
/// </summary>
public static class ColorValuesUtil
{
    public static Color _defaultColor = Color.white;
    public static Color _LockedColor = new Color(0.35f, 0.35f, 0.35f, 1f);
    public static Color _inactiveButtonTextColor = new Color(0.6f, 0.6f, 0.6f, 1f);
    public static Color _progressBarDefaultColor = new Color(0.2f, 0.6f, 1f, 1f);
    public static Color _progressBarUpgradeColor = new Color(0.3f, 0.85f, 0.2f, 1f);
    public static Color _progressBarBgDefaultColor = new Color(0.1f, 0.25f, 0.45f, 1f);
    public static Color _progressBarBgUpgradeColor = new Color(0.1f, 0.35f, 0.1f, 1f);
}
