using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// Makes a player controller a bot's: the controller counts as a bot from the moment this is
    /// added, and each unit it gets is driven by the unit's behaviour tree instead of a client's
    /// input.
    /// </summary>
    public class BotController : MonoBehaviour
    {
        public PlayerControllerServer PlayerController { get; private set; }

        private void Awake()
        {
            PlayerController = GetComponent<PlayerControllerServer>();
            PlayerController.BindToBotController(this);
            PlayerController.UnitSpawned += OnUnitSpawned;
        }

        private void OnDestroy()
        {
            if (PlayerController != null)
            {
                PlayerController.UnitSpawned -= OnUnitSpawned;
            }
        }

        /// <summary>
        /// The bot plays at the level of the arena given: its units' abilities and reactions are
        /// those of the arena's bot parameters.
        /// </summary>
        public void SetAi(int arena)
        {
            PlayerController.PlayerArena = arena;
        }

        public void OnUnitSpawned(PlayerControllerServer playerController, BaseUnit unit)
        {
            BehaviorTree behaviorTree = unit.GetComponent<BehaviorTree>();
            if (behaviorTree == null)
            {
                Debug.LogWarningFormat("Bot {0} got unit {1} without a behaviour tree; it will stand still.", playerController.PlayerName, unit.name);
                return;
            }

            behaviorTree.EnableBehavior();
        }
    }
}
