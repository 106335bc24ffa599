/*
 * Makes this object follow a target's horizontal position and heading while keeping the height and
 * pitch the target had when Setup was called. The component stays disabled until Setup provides
 * the target.
 */
using UnityEngine;

public class WeaponVisualStabilizer : MonoBehaviour
{
    private Transform _followTransform;

    private Vector3 _originalPosition;

    private Vector3 _originalRotation;

    private void Awake()
    {
        // Disabled so LateUpdate does not read a target that has not been set.
        base.enabled = false;
    }

    public void Setup(Transform target)
    {
        _followTransform = target;
        // Position and rotation are taken only here; later changes to the target's height and
        // pitch are ignored.
        _originalPosition = _followTransform.position;
        _originalRotation = _followTransform.eulerAngles;
        base.enabled = true;
    }

    private void LateUpdate()
    {
        var position = _followTransform.position;
        // A target that moves from height 1 to 1.4 still leaves this object at 1.
        position.y = _originalPosition.y;
        base.transform.position = position;
        Vector3 eulerAngles = _followTransform.eulerAngles;
        // Only the pitch is held; yaw and roll still follow the target.
        eulerAngles.x = _originalRotation.x;
        base.transform.eulerAngles = eulerAngles;
    }
}
