/*
 * Keeps a screen-space marker over the local player's unit, rotated to show which way the unit
 * faces. It hides the marker when this is not a client or there is no living local unit. It runs
 * in LateUpdate, so it reads the unit's pose after that frame's Update calls.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using UnityEngine;

public class UnitFacingUI : MonoBehaviour
{
    [SerializeField] private RectTransform _facingUiTransform = null;

    private WorldUIController _worldUi = null;

    private void LateUpdate()
    {
        if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || !PlayerControllerClient.Me.Unit.Damageable.IsAlive)
        {
            if (_facingUiTransform.gameObject.activeSelf)
            {
                _facingUiTransform.gameObject.SetActive(false);
            }
            return;
        }

        var unit = PlayerControllerClient.Me.Unit;
        
        if (!_facingUiTransform.gameObject.activeSelf)
        {
            _facingUiTransform.gameObject.SetActive(true);
            // WorldUIController is fetched only when the marker turns on; it supplies the height
            // above the unit.
            _worldUi = unit.GetComponent<WorldUIController>();
        }
        // Rotates the marker by the negated yaw around screen Z; e.g. a unit facing 90 degrees
        // turns the marker by −90.
        _facingUiTransform.rotation = Quaternion.Euler(new Vector3(0,0,-unit.transform.rotation.eulerAngles.y));
        _facingUiTransform.position = Camera.main.WorldToScreenPoint(unit.transform.position + _worldUi.Height * Vector3.up);
    }
}
