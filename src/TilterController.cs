using UnityEngine;

/// <summary>
/// Rolls its transform sideways: a tilt of 0.5 is level, 0 and 1 lean fully to either side.
/// </summary>
public class TilterController : MonoBehaviour
{
    [SerializeField]
    private float _maxAngle = 5f;

    public void Tilt(float percentage)
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(-_maxAngle, _maxAngle, percentage));
    }
}
