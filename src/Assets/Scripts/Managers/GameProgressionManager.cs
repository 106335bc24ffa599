using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
  /// <summary>
  /// Server-only tracker that shortens respawn time by an equal share for each destroyed portal.
  /// </summary>
  public class GameProgressionManager : NetworkBehaviour
  {
    private int _respawnTimeDeductionPerObjective;
    private int _destroyedObjectives;

    public static GameProgressionManager Instance { get; private set; }

    /// <summary>
    /// Example: respawn time 30 with 2 portals gives 10 per objective, so after 1 destroyed portal
    /// the deduction is 10.
    /// </summary>
    public int RespawnTimeDeduction { get { return _respawnTimeDeductionPerObjective * _destroyedObjectives; } }

    private void Awake() {
      if (Instance != null && Instance != this) {
        Destroy(this);
        return;
      }

      Instance = this;
    }
    
    public override void OnStartClient() {
      base.OnStartClient();

      // On a pure client the component removes itself, so on clients Instance can point at a
      // destroyed object.
      if (!isServer) {
        Destroy(this);
        return;
      }
      
    }

    public override void OnStartServer() {
      base.OnStartServer();

      CobraStateMachine.GameStateChanged += OnGameStateChanged;
    }

    private void OnDestroy() {
      // This unsubscribes even if OnStartServer never subscribed, and removing a handler that is
      // not attached does nothing.
      CobraStateMachine.GameStateChanged -= OnGameStateChanged;
    }

    private void OnGameStateChanged(GameStateType gameStateType) {
      if (gameStateType != GameStateType.Running) {
        return;
      }

      // Runs on each switch into Running, so it resets the count and subscribes again to every
      // portal.
      FindAllMiniObjectives();
    }

    private void FindAllMiniObjectives() {
      _destroyedObjectives = 0;
      
      foreach (var portal in PortalsManager.Instance.AvailablePortals) {
        // The handler is removed before it is added, so running this more than once keeps a
        // single subscription per portal.
        portal.Building.Damageable.Died -= OnPortalDestroyed;
        portal.Building.Damageable.Died += OnPortalDestroyed;
      }

      //contrary to common logic, we take into account that an extra objective (the rift)
      //always exist and we need to remove from its account only when all portals will be destroyed.
      _respawnTimeDeductionPerObjective = GlobalConfigManager.instance.PlayerRespawnTime / (PortalsManager.Instance.AvailablePortals.Count + 1);
    }

    private void OnPortalDestroyed(Damageable damageable) {
      _destroyedObjectives++;
    }
  }
}
