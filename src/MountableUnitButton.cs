/*
 * A single scene-wide button for entering and leaving mountable units. Show activates the button
 * and stores its type, using the enter sprite only for Enter and the exit sprite for every other
 * type. Clicked then acts on the stored type through the local player's mountable-unit controls.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MountableUnitButton : MonoSingleton<MountableUnitButton>
{
    [SerializeField]
    private GameObject _buttonGameobject;
    [SerializeField]
    private Image _buttonImage;
    [SerializeField]
    private Sprite _enterSprite;
    [SerializeField]
    private Sprite _exitSprite;

    private MountableUnitButtonType _buttonType;

    protected override void InternalInit()
    {
        
    }

    protected override void InternalOnDestroy()
    { 
    }

    public void Clicked()
    {
        switch(_buttonType)
        {
            case MountableUnitButtonType.Enter:
                TryEnter();
                break;
            case MountableUnitButtonType.Leave:
                TryLeave();
                break;
            // Eject is accepted but does nothing.
            case MountableUnitButtonType.Eject:
                break;
            default:
                // Any value outside the three handled types throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Show(MountableUnitType mountableUnitType, MountableUnitButtonType buttonType)
    {
        _buttonGameobject.SetActive(true);
        _buttonType = buttonType;

        if(buttonType == MountableUnitButtonType.Enter)
        {
            _buttonImage.sprite = _enterSprite;
        }
        else
        {
            _buttonImage.sprite = _exitSprite;
        }
    }

    public void Hide()
    {
        _buttonGameobject.SetActive(false);
    }

    private void TryEnter()
    {
        // Only humanoid units can enter; any other unit, or no detected free mountable unit, makes
        // the click do nothing.
        var humanUnit = PlayerControllerClient.Me.Unit as BaseHumanoidUnit;
        if(humanUnit == null)
        {
            return;
        }

        var mountableUnit = humanUnit.FreeMountableUnitDetector.CurrentMountableUnit;
        if (mountableUnit == null)
        {
            return;
        }

        // The target unit is sent by its network id.
        PlayerControllerClient.Me.NetworkMountableUnitControls.TryEnterMountableUnit(mountableUnit.netId.Value);
    }

    private void TryLeave()
    {
        // The current unit's type is sent; PlayerControllerClient.Me and its Unit must be present
        // here.
        PlayerControllerClient.Me.NetworkMountableUnitControls.TryLeaveMountableUnit(PlayerControllerClient.Me.Unit.Type);
    }
}
