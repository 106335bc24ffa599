using System;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Units;
using UnityEngine;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// A bot's unit selection: where a human is shown the selection screen, the bot picks at once,
    /// its set army unit, or when it is to be a monster the monster picked for it, and spawns as
    /// a human would when the selection time ends.
    /// </summary>
    public class BotSelectionController : UnitSelectionControllerServer
    {
        private UnitType _botUnitType = UnitType.Soldier;

        /// <summary>
        /// randomize picks any of the supported bot units instead of the one given.
        /// </summary>
        public void SetBotUnit(bool randomize, GameDirector.SupportedBotType botType)
        {
            if (randomize)
            {
                Array botTypes = Enum.GetValues(typeof(GameDirector.SupportedBotType));
                botType = (GameDirector.SupportedBotType)botTypes.GetValue(UnityEngine.Random.Range(0, botTypes.Length));
            }

            _botUnitType = (UnitType)Enum.Parse(typeof(UnitType), botType.ToString());
        }

        public override void InternalTryShowUnitSelectionToClient()
        {
            if (!CanSelectUnit(true))
                return;

            StopAllCoroutines();
            IsChoosingUnit = true;
            SelectUnitType(IsSelectingMonster ? null : new UnitEquippedItems(_botUnitType));
        }

        /// <summary>
        /// A bot has no client to show the countdown to.
        /// </summary>
        public override void TrySendGameStartingMessage(UnitType unitType)
        {
            Debug.LogFormat("Bot {0} chose {1}", PlayerController.ServerController.PlayerName, unitType);
        }
    }
}
