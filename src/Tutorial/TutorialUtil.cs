/*
 * Static helpers for tutorial steps. They spawn training units that borrow a real unit type's
 * equipment and abilities, and steer a unit's TutorialAI into attack, follow, go-to or idle
 * states. They also map hand-pointer positions to ability slots and show or hide the hand pointer.
 * The pointer helpers share one static flag across all callers, so after one show no other takes
 * effect until TryHidePointer runs.
 */
using System;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Units;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;

using UnityEngine;
using UnityEngine.UI;
using Cobra.Script.UI.Animation;

namespace Tutorial
{
    public static class TutorialUtil
    {
        private static bool _isPointerShown;

        public static BaseUnit SpawnDummyUnit(UnitType unitType, bool shouldAnimateSpawn = true)
        {
            // Non-tutorial types are rejected with a logged error and a null result instead of an
            // exception.
            if (!unitType.IsTutorialUnitType())
            {
                Debug.LogErrorFormat("Tried to spawn: {0}, but this unit is not of tutorial type", unitType);
                return null;
            }

            UnitType usedUnitType;
            string unitNickname;
            // Each dummy type maps to the real type whose equipment and abilities it uses, plus a
            // display nickname; the monster's nickname comes from the tutorial data. Any other
            // tutorial type throws.
            switch (unitType)
            {
                case UnitType.DummySoldier:
                    usedUnitType = UnitType.Soldier;
                    unitNickname = "Training Soldier";
                    break;
                case UnitType.DummyHelicopter:
                    usedUnitType = UnitType.Helicopter;
                    unitNickname = "Training Helicopter";
                    break;
                case UnitType.DummyMonster:
                    usedUnitType = UnitType.Bruiser;
                    unitNickname = TutorialFlowManager.instance.TutorialDataManager.TrainingMonsterName;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("unitType", unitType, null);
            }

            // The prefab is spawned for the dummy type itself, while equipment is built for the
            // mapped type.
            BaseUnit spawnedUnit = UnitSpawnUtil.SpawnUnitPrefab(unitType, null,
                new UnitEquippedItems(usedUnitType), unitNickname);
            // No player registers a training unit's abilities: it gets its counterpart's builtin ones.
            DynamicAbilityMetadata[] abilities = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(usedUnitType)
                .Where(ability => ability.Index == 0).ToArray();
            foreach (DynamicAbilityMetadata ability in abilities)
            {
                spawnedUnit.RegisterAbility(ability.Id, 1);
            }
            // Abilities are registered first, then the count is set to the number registered, then
            // registration is marked complete.
            spawnedUnit.SetAbilityCount(abilities.Length);
            spawnedUnit.MarkAllAbilitiesRegistered();
            if (shouldAnimateSpawn)
            {
                spawnedUnit.TryAnimateSpawn(0f);
            }
            else if (spawnedUnit.Type == UnitType.DummyMonster)
            {
                // With no spawn animation, a dummy monster's mesh is made visible directly; if the
                // model is not a MonsterModel, nothing happens.
                MonsterModel monsterModel = spawnedUnit.BaseUnitModel as MonsterModel;
                if (monsterModel != null)
                {
                    monsterModel.SetMeshVisibility(true);
                }
            }

            return spawnedUnit;
        }

        public static TutorialAI SetUnitAttackTarget(BaseUnit unit, BaseUnit targetUnit, float targetHealth)
        {
            // Each Set helper returns null when the unit or its TutorialAI is missing, with
            // GetTutorialAi logging why. Otherwise it stores the target and then switches the
            // state.
            TutorialAI tutorialAi = GetTutorialAi(unit);
            if (tutorialAi == null)
            {
                return null;
            }

            tutorialAi.SetAttackTarget(targetUnit, targetHealth);
            tutorialAi.SetBehaviorState(TutorialAI.State.Attack);
            return tutorialAi;
        }

        public static TutorialAI SetUnitFollowTarget(BaseUnit unit, GameObject followTarget, float minimumDistance)
        {
            TutorialAI tutorialAi = GetTutorialAi(unit);
            if (tutorialAi == null)
            {
                return null;
            }

            tutorialAi.SetFollowTarget(followTarget, minimumDistance);
            tutorialAi.SetBehaviorState(TutorialAI.State.Follow);
            return tutorialAi;
        }

        public static TutorialAI SetUnitGoToTarget(BaseUnit unit, Vector3 targetPosition)
        {
            TutorialAI tutorialAi = GetTutorialAi(unit);
            if (tutorialAi == null)
            {
                return null;
            }

            tutorialAi.SetTarget(targetPosition);
            tutorialAi.SetBehaviorState(TutorialAI.State.GoTo);
            return tutorialAi;
        }

        public static TutorialAI SetUnitIdle(BaseUnit unit)
        {
            TutorialAI tutorialAi = GetTutorialAi(unit);
            if (tutorialAi == null)
            {
                return null;
            }

            tutorialAi.SetBehaviorState(TutorialAI.State.Idle);
            return tutorialAi;
        }

        /// <summary>
        /// Logs an error and returns null for a null unit or one without a TutorialAI component;
        /// the second log passes the unit's GameObject as context.
        /// </summary>
        public static TutorialAI GetTutorialAi(BaseUnit baseUnit)
        {
            if (baseUnit == null)
            {
                Debug.LogError("Unable to GetTutorialAi because BaseUnit is null");
                return null;
            }

            TutorialAI tutorialAi = baseUnit.GetComponent<TutorialAI>();
            if (tutorialAi == null)
            {
                Debug.LogError("Unable to SetDummyMonsterBehaviour because there is no TutorialAI component on the monster unit", 
                    baseUnit.gameObject);
                return null;
            }

            return tutorialAi;
        }

        /// <summary>
        /// Main, secondary and tertiary ability buttons map to slots 0, 1 and 2; any other position
        /// logs an error and yields null.
        /// </summary>
        public static int? GetHandpointerAbilityIndex(HandpointerPositionType handpointerPositionType)
        {
            if (handpointerPositionType == HandpointerPositionType.MainAbilityButton)
            {
                return 0;
            }

            if (handpointerPositionType == HandpointerPositionType.SecondaryAbilityButton)
            {
                return 1;
            }

            if (handpointerPositionType == HandpointerPositionType.TertiaryAbilityButton)
            {
                return 2;
            }

            Debug.LogErrorFormat("handpointerPositionType: {0} is not an ability button handpointer position type", 
                handpointerPositionType);
            return null;
        }

        public static void TryShowPointer(HandpointerPositionType handpointerPositionType, 
            HandpointerAnimationType handpointerAnimation, float timeSinceLastValidInputData, 
            float showPointerInterval)
        {
            // timeSinceLastValidInputData is subtracted from Time.time, so it acts as the time of
            // the last input. With 12.0 and an interval of 5, nothing shows at 16 and the pointer
            // appears at 17.5. Nothing happens while a pointer is already shown.
            if (_isPointerShown || Time.time - timeSinceLastValidInputData < showPointerInterval)
            {
                return;
            }

            TutorialUiPointers.instance.ActivateUiPointer(
                handpointerPositionType, handpointerAnimation);
            _isPointerShown = true;
        }

        public static void TryHidePointer()
        {
            if (!_isPointerShown)
            {
                return;
            }
            
            // Only stops the hand-pointer animation and clears the flag, so the next
            // TryShowPointer can show one again.
            TutorialUiPointers.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }
    }
}
