using UnityEngine;

/// <summary>
/// Starts and stops a group of rotators together, such as a vehicle's wheels.
/// </summary>
public class RotatorController : MonoBehaviour
{
    [SerializeField]
    private Rotator[] _rotators;

    public void SetRotators(bool isRotating)
    {
        foreach (var rotator in _rotators)
        {
            rotator.enabled = isRotating;
        }
    }
}
