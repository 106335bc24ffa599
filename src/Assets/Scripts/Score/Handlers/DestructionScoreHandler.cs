/*
 * Awards score on the server whenever the unit on this object causes destruction. A hit damageable
 * with a BaseUnit earns the units-destroyed modifier; otherwise one carrying a Building component
 * earns the buildings modifier; anything else earns nothing. The serialization overrides write no
 * state of their own and only return the base result.
 */
using Assets.Scripts.Abilities;
using UnityEngine.Networking;

namespace Assets.Scripts.Score.Handlers
{
    public class DestructionScoreHandler : BaseScoreHandler
    {
        public override void OnStartServer()
        {
            base.OnStartServer();
            GetComponent<BaseUnit>().DestructionCaused += OnDestructionCaused;
        }

        private void OnDestructionCaused(BaseAbility baseAbility, Damageable damageable)
        {
            // The unit check runs first and returns early, so a damageable with both a unit and a
            // Building scores only as a unit.
            var unit = damageable.BaseUnit;
            if(unit != null)
            {
                IncreaseScore(ScoreManager.MonsterUnitsDestroyedScoreModifier, baseAbility);
                return;
            }

            var building = damageable.GetComponent<Building>();
            if(building != null)
            {
                IncreaseScore(ScoreManager.MonsterBuildingsDestroyedScoreModifier, baseAbility);
                return;
            }
        }

        #region UNET Version
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool dirty = false;
            bool baseDirty = base.OnSerialize(writer, forceAll);

            return dirty | baseDirty;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}
