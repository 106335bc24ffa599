// Stand-in for the Ultimate Joystick asset's on-screen stick, written from this project's
// callers: a device, so it keeps the stick position set on it and draws nothing.
using UnityEngine;

public class UltimateJoystick : MonoBehaviour
{
    private Vector2 _position;
    private bool _isTouched;

    /// <summary>The group that shows and enables the stick; added to the object when missing.</summary>
    public CanvasGroup JoytstickCanvasGroup
    {
        get
        {
            var canvasGroup = GetComponent<CanvasGroup>();
            return canvasGroup != null ? canvasGroup : gameObject.AddComponent<CanvasGroup>();
        }
    }

    /// <summary>
    /// Holds the stick at this position (each axis -1..1, at most 1 from the centre) as if touched.
    /// </summary>
    public void SetPosition(Vector2 position)
    {
        _position = position.magnitude > 1f ? position.normalized : position;
        _isTouched = true;
    }

    /// <summary>Releases the stick back to the centre.</summary>
    public void ResetJoystick()
    {
        _position = Vector2.zero;
        _isTouched = false;
    }

    public Vector2 GetPosition()
    {
        return _position;
    }

    /// <summary>How far the stick is from the centre, 0..1.</summary>
    public float GetDistance()
    {
        return _position.magnitude;
    }

    /// <summary>Whether the stick is being touched.</summary>
    public bool GetJoystickState()
    {
        return _isTouched;
    }
}
