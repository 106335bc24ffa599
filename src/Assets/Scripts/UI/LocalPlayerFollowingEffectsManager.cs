/*
 * Passes each unit announced through BasePlayerController.UnitSet to every configured UI effect,
 * and clears all effects when the unit is null. Awake subscribes to the server-start and
 * local-controller-assigned events. Only after a local controller is assigned does it start
 * listening for UnitSet. When a server starts on a process that is not a client, the whole parent
 * object is destroyed.
 */
using Assets.Scripts.FX;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using UnityEngine;

namespace Assets.Scripts.UI
{
  public class LocalPlayerFollowingEffectsManager : MonoBehaviour
  {
    [SerializeField]
    private BaseUnitUiEffect[] _unitUiEffects;

    private BaseUnit _targetUnit;

    private void Awake()
    {
      // This object is moved with setparent to the game client, we can't use a constant instance over game sessions
      WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
      // Removing before adding keeps exactly one handler on each event.
      WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;

      PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
      PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
    }

    private void OnDestroy()
    {
      if (WelrenexNetworkManager.Instance != null)
      {
        WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
      }
      PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
      

      // UnitSet is static, so it must be removed here or it would keep calling into a destroyed
      // object.
      BasePlayerController.UnitSet -= OnUnitSet;
    }

    private void OnServerStarted()
    {
      // Unsubscribes first, so only the first server start is handled.
      WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
      //destroy noisy ui and fx
      if (!WelrenexNetworkManager.IsClient)
      {
        // Destroys the parent rather than only this object, so sibling UI and FX go with it.
        // OnDestroy then removes the remaining handlers.
        Destroy(transform.parent.gameObject);
      }
    }

    private void OnLocalPlayerControllerAssigned()
    {
      //if the server has set a unit, we already need to register this manager
      PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
      BasePlayerController.UnitSet -= OnUnitSet;
      // The remove-then-add keeps one UnitSet handler even if this runs more than once.
      BasePlayerController.UnitSet += OnUnitSet;
    }

    private void OnUnitSet(BaseUnit unit)
    {
      _targetUnit = unit;
      // A null unit clears the effects instead of passing null to SetUnit.
      if (_targetUnit == null)
      {
        ResetFollowingAndEffects();
      }
      else
      {
        SetFollowingAndEffects();
      }
    }

    private void ResetFollowingAndEffects()
    {
      foreach (var unitUiEffect in _unitUiEffects)
      {
        unitUiEffect.ClearEffect();
      }
    }

    private void SetFollowingAndEffects()
    {
      foreach (var unitUiEffect in _unitUiEffects)
      {
        unitUiEffect.SetUnit(_targetUnit);
      }
    }
  }
}
