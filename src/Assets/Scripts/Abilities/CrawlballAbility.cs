/*
 * A monster ability that turns its owner into a rolling ball for the duration of its parent
 * CompositeDurationAbility. It must sit directly under that composite, whose own parent carries an
 * InverseCompositeDurationAbilityWrapper that supplies the crawler unit model and the ball ability
 * model. Activation adds a forward booster lasting the parent's duration and moves the owner onto
 * the rolling-monster layer; stopping restores the monster layer. The ball enter and exit
 * animations play only on clients. Its spinning particle systems stop on stop, on deactivation of
 * client effects, and when the owner dies.
 */
using Newtonsoft.Json;
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class CrawlballAbility : BaseMonsterAbility
    {
        private CompositeDurationAbility _parent;
        private CrawlerModel _crawlerModel;
        private BaseCrawlerBallAbilityModel _crawlBallAbilityModel;

        [SerializeField]
        [JsonProperty]
        private float _ballSpeedMultiplier = 2f;

        protected override void Start()
        {
            base.Start();

            // If either check fails, Start returns before subscribing to death or loading models,
            // and those fields stay null.
            if (transform.parent == null)
            {
                Debug.LogError("CrawlballAbility expects to be nested under a CompositeDurationAbility!");
                return;
            }

            _parent = transform.parent.GetComponent<CompositeDurationAbility>();

            if (_parent == null)
            {
                Debug.LogError("CrawlballAbility expects to be nested under a CompositeDurationAbility!");
                return;
            }

            if (OwningBaseUnit != null && OwningBaseUnit.Damageable != null)
            {
                // Subscribed once here and removed again in OnMonsterDied.
                OwningBaseUnit.Damageable.Died += OnMonsterDied;
            }

            InitializeModels();
        }

        private void InitializeModels()
        {
            // We expect the parent to be the composite and the second level duration ability to be the current wrapper under which everything else is placed
            var parentWrapper = _parent.transform.parent.GetComponent<InverseCompositeDurationAbilityWrapper>();
            // If the wrapper is missing, both model fields stay null and every model call below is
            // skipped.
            if (parentWrapper != null)
            {
                // Direct casts: a unit model or ability model of another type throws
                // InvalidCastException here.
                _crawlerModel = (CrawlerModel)parentWrapper.OwningBaseUnit.BaseUnitModel;
                _crawlBallAbilityModel = (BaseCrawlerBallAbilityModel)parentWrapper.BaseAbilityModel;

                _crawlBallAbilityModel.Initialize(OwnerMonster.ModelAnimator);
            }
        }

        protected override void ActivateLogic(bool isFirstExecution, Networking.V2.Player.PlayerInputCommandInput input)
        {
            if (isClient && _crawlBallAbilityModel != null)
            {
                _crawlBallAbilityModel.PlayBallEnter();
            }

            if (_crawlBallAbilityModel != null)
            {
                // Runs on the server and on clients alike, unlike the enter animation above.
                _crawlBallAbilityModel.SetGroundClippingPlane(_crawlerModel.GroundClippingPlaneTransform);
            }

            // The boost lasts the parent's AbilityDuration and uses _ballSpeedMultiplier (default
            // 2) as its value; StopLogic does not remove it.
            OwnerMonster.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.ForwardBoosters, _parent.AbilityDuration, _ballSpeedMultiplier);
            // Set recursively so child colliders switch layers too. StopLogic sets them all to
            // Layers.Monster, not to the layers they had before.
            OwnerMonster.gameObject.SetLayerRecursively(Layers.RollingMonster);
        }

        public override void StopLogic(bool isFirstExecution)
        {
            base.StopLogic(isFirstExecution);

            if (isClient && _crawlBallAbilityModel != null)
            {
                _crawlBallAbilityModel.PlayBallExit();
            }

            if (_crawlBallAbilityModel != null)
            {
                _crawlBallAbilityModel.StopSpinningParticleSystems();
            }

            OwnerMonster.gameObject.SetLayerRecursively(Layers.Monster);
        }

        protected override void ActivateClientEffects(Networking.V2.Player.PlayerInputCommandInput input)
        {

        }

        protected override void DeactivateClientEffects()
        {
            base.DeactivateClientEffects();

            if (_crawlBallAbilityModel != null)
            {
                _crawlBallAbilityModel.StopSpinningParticleSystems();
            }
        }

        private void OnMonsterDied(Damageable damageable)
        {
            if (OwningBaseUnit != null && OwningBaseUnit.Damageable != null)
            {
                OwningBaseUnit.Damageable.Died -= OnMonsterDied;
            }

            if (_crawlBallAbilityModel != null)
            {
                _crawlBallAbilityModel.StopSpinningParticleSystems();
            }
        }
    }
}
