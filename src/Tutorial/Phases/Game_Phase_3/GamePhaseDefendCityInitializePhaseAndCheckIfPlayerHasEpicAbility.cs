/*
 * Prepares the defend-city phase and decides whether the epic-ability branch applies. OnStepEnter
 * makes the defense point invulnerable, spawns a hidden invulnerable dummy monster, sets the
 * player respawn time and opens unit selection. It then stores in TutorialDataManager the first
 * available ability of the chosen rarity among the tutorial unit types. When the armory becomes
 * visible, its Select button is disabled and the step resolves Success if an ability was found,
 * Fail if not.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

/// <summary>
/// "Play continues until defense is broken!" (Player death penalty = 7)
/// </summary>
namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityInitializePhaseAndCheckIfPlayerHasEpicAbility : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;

        // Time until respawn = 7
        [Range(0, 10), SerializeField, Tooltip("Player respawn time")]
        private int _playerRespawnTime = 7;

        [Tooltip("The ability rarity type we're looking for"), SerializeField]
        private AbilityRarityType _selectedAbilityRarityType = AbilityRarityType.Rare;

        /// <summary>
        /// Order matters: the search returns the ability of the first listed unit type that has
        /// one.
        /// </summary>
        [Tooltip("The tutorial unit types we check against"), SerializeField]
        private UnitType[] _tutorialUnitTypes = { UnitType.Soldier, UnitType.Helicopter };

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            ArmoryUiManager.instance.VisibilityChanged += OnArmoryVisibilityChanged;
            DefensePoint.Instance.Damageable.SetInvulnerability(true);

            SpawnDummyMonster();
            // Applies the inspector value, default 7 within the range 0 to 10.
            MonoSingleton<GlobalConfigManager>.instance.UpdatePlayerRespawnTime(_playerRespawnTime);
            PlayerControllerClient.Me.ServerController.UnitSelectionControllerServer.TryShowUnitSelectionToClient();

            MonoSingleton<Assets.Scripts.Tutorial.TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata = GetAbilityWithRarityInUnitTypes(_tutorialUnitTypes, _selectedAbilityRarityType);

            return _promise;
        }

        private void SpawnDummyMonster()
        {
            BaseUnit dummyMonster = TutorialUtil.SpawnDummyUnit(UnitType.DummyMonster);

            dummyMonster.Damageable.SetInvulnerability(true);
            dummyMonster.SetVisibility(isVisible: false);
        }

        private void OnArmoryVisibilityChanged(bool isVisible)
        {
            // Hide events are ignored. The step resolves when the armory is shown.
            if (isVisible == false) { return; }

            // Preventing player from changing units while tutorial unit selection is visible
            ArmoryUiManager.instance.SetSelectButtonInteractability(false);

            // Null metadata means no listed unit type had an available ability of the wanted
            // rarity, which gives Fail.
            _promise.Resolve(MonoSingleton<Assets.Scripts.Tutorial.TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata != null ? StepResult.Success : StepResult.Fail);
        }

        protected override void OnStepExitSuccess()
        {
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            // Returns when the ArmoryUiManager singleton is gone, so teardown works after the
            // armory is destroyed.
            if (MonoSingleton<ArmoryUiManager>.instance == null) { return; }
            MonoSingleton<ArmoryUiManager>.instance.VisibilityChanged -= OnArmoryVisibilityChanged;
        }

        private DynamicAbilityMetadata GetAbilityWithRarityInUnitTypes(UnitType[] unitTypes, AbilityRarityType abilityRarityType)
        {
            int length = unitTypes.Length;

            for (int i = 0; i < length; i++)
            {
                UnitType unitType = unitTypes[i];
                // Example: with Soldier then Helicopter, no such Soldier ability and one for
                // Helicopter, the loop skips Soldier and returns the Helicopter ability. An empty
                // array returns null.
                DynamicAbilityMetadata ability = AbilityUtil.GetFirstOrDefaultAvailableAbilityWithRarity(unitType, abilityRarityType);

                if (ability == null)
                {
                    continue;
                }

                return ability;
            }

            return null;
        }
    }
}
