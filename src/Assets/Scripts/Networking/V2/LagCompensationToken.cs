/*
 * Records a transform and a position so Revert can move the transform back there. A null transform
 * is logged, and the token stays empty.
 */
using UnityEngine;

namespace Assets.Scripts.Networking.V2
{
  public class LagCompensationToken
  {
    private readonly Transform _effectedTransform;
    private readonly Vector3 _originalPosition;

    public LagCompensationToken(Transform effectedTransform, Vector3 originalPosition)
    {
      if (effectedTransform == null)
      {
        Debug.LogError("received null effected transform!");
        return;
      }

      _effectedTransform = effectedTransform;
      _originalPosition = originalPosition;
    }

    public void Revert()
    {
      _effectedTransform.position = _originalPosition;
    }
  }
}
