/*
 * Links a ray effect on a networked unit to this object. Setup looks up the local client object
 * for the given network id. When it is found, the bezier from its IRayBezierController is aimed at
 * this transform and animated open, while a null result restarts the search. OnDestroy animates
 * the line closed if it was connected, or otherwise stops the pending search.
 */
using Assets.Scripts.Abilities;
using UnityEngine;
using UnityEngine.Networking;

public class UnitConnectorEffect : MonoBehaviour
{
    private uint _targetNetId;
    private Coroutine _findLocalObjectCoroutine;
    private BezierController _rayBezierController;

    public void Setup(uint connectedUnitNetId)
    {
        // The component starts disabled; the connection is made later by the lookup callback.
        enabled = false;
        _targetNetId = connectedUnitNetId;
        _findLocalObjectCoroutine = NetworkUtil.FindLocalClientObject(new NetworkInstanceId(connectedUnitNetId), FoundConnectedUnit);
    }

    public uint TargetNetId { get { return _targetNetId; } }

    private void FoundConnectedUnit(GameObject foundGameObject)
    {
        if (foundGameObject == null)
        {
            Setup(_targetNetId);
            return;
        }

        IRayBezierController rayBezierController = foundGameObject.GetComponentInChildren<IRayBezierController>();

        if (rayBezierController != null)
        {
            _rayBezierController = rayBezierController.RayBezierController;
        }

        if (_rayBezierController != null)
        {
            _rayBezierController.BezierTarget = transform;
            _rayBezierController.AnimateOpenCloseLine(true);
        }

        // Cleared so OnDestroy does not try to stop a search that has already finished.
        _findLocalObjectCoroutine = null;
    }

    private void OnDestroy()
    {
        if (_rayBezierController != null)
        {
            _rayBezierController.AnimateOpenCloseLine(false);
            _rayBezierController = null;
        }
        else if (_findLocalObjectCoroutine != null)
        {
            NetworkUtil.StopFindLocalClientObject(_findLocalObjectCoroutine);
            _findLocalObjectCoroutine = null;
        }
    }
}
