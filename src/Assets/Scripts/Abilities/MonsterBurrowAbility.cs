/*
 * Implements a monster burrow. On activation it queues timed stat modifiers and plays the enter
 * effects. On a first execution it also moves the unit to a burrowed layer and, on the server,
 * makes the monster's minions burrow too. Once enter time plus burrow duration has passed,
 * InternalTick starts ExitBurrowMode. That sends the minions out, raises StartExitBurrow, waits
 * through the tell, runs the server and client exit paths and restores the unit's layer. The three
 * events let other components follow these stages, and StartExitBurrow also ends the ability's
 * active state.
 */
using System;
using System.Collections;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Monster;
using BehaviorDesigner.Runtime;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip, JsonObject(MemberSerialization.OptIn)]
    public class MonsterBurrowAbility : BaseMonsterAbility
    {
        [JsonProperty, SerializeField, Tooltip("How long the monster will be burrowed under ground"), Range(1, 15)]
        private float _burrowDuration = 3f;

        [JsonProperty, SerializeField, Tooltip("Amount of explosive damage caused on exit"), Range(0, 1000)]
        private float _exitDamage = 10f;

        [JsonProperty, SerializeField, Tooltip("Radius of explosive damage on exit"), Range (0, 30)]
        private float _exitDamageRadius = 15;

        /// <summary>
        /// _tellTime is both the wait before surfacing and how long the unit is held at speed 0 for
        /// it; a value of 0 skips the tell entirely.
        /// </summary>
        [JsonProperty, SerializeField, Tooltip("How much time before exit to show a visual cue to all units of exit"), Range(0, 5)]
        private float _tellTime = 1f;

        [JsonProperty, SerializeField, Tooltip("How long does it take the monster to burrow (disables input during this time)"), Range(0, 3)]
        private float _burrowEnterTime = 1f;

        [JsonProperty, SerializeField, Tooltip("How long does it take the monster to exit burrow (disables input during this time)"), Range(0, 3)]
        private float _burrowExitTime = 1f;

        [JsonProperty, SerializeField, Tooltip("Movement speed bonus while burrowed (1 = no bonus, 2 = x2 speed)"), Range(1, 3)]
        private float _burrowMovementSpeedModifier = 2;

        public float BurrowDuration
        {
            get { return _burrowDuration; }
        }

        public float BurrowEnterTime
        {
            get { return _burrowEnterTime; }
        }

        public event Action EnterBurrow;

        public event Action StartExitBurrow;

        public event Action ExitBurrow;

        /// <summary>
        /// Drops every subscriber so handlers on other objects are no longer called or referenced
        /// once this component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            EnterBurrow = null;
            StartExitBurrow = null;
            ExitBurrow = null;
        }

        /// <summary>
        /// Raises EnterBurrow and moves the unit's whole hierarchy to the BurrowedMonster layer;
        /// ExitBurrowMode later puts it back on the Monster or Minions layer.
        /// </summary>
        public void FirstExecutionSharedActivationLogic()
        {
            EnterBurrow.SafeInvoke(true);
            OwningBaseUnit.gameObject.SetLayerRecursively(Layers.BurrowedMonster);
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // Timers
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Burrow, _burrowEnterTime + _burrowDuration, 1);
            // With defaults (enter 1, duration 3, tell 1, exit 1) the Burrow modifier lasts 4 s
            // and this input lock 6 s, covering the whole burrow from going under to the end of
            // the exit.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, _burrowEnterTime + _burrowDuration + _tellTime + _burrowExitTime, 1);
            // The unit stands still for the enter time; the next modifier applies the burrow speed
            // multiplier (x2 by default) for enter time plus duration, 4 s by default.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _burrowEnterTime, 0f);
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _burrowEnterTime + _burrowDuration, _burrowMovementSpeedModifier);

            TryPlayEnterEffect();

            // Modifiers and the enter effect apply on every execution; only the first raises
            // EnterBurrow, changes the layer and runs the server logic.
            if (!isFirstExecution)
            {
                return;
            }

            FirstExecutionSharedActivationLogic();
            ActivateLogicServer();
        }

        /// <summary>
        /// Server only. A burrowing minion disables its behavior tree until ExitBurrowServer
        /// re-enables it. Each living minion of OwnerMonster that has its own burrow ability is
        /// then force-activated so it burrows alongside.
        /// </summary>
        private void ActivateLogicServer()
        {
            if (!isServer)
            {
                return;
            }
            
            if (OwningBaseUnit.IsMinion)
            {
                OwningBaseUnit.GetComponent<BehaviorTree>().DisableBehavior(true);
            }
            
            if (OwnerMonster == null)
            {
                return;
            }

            foreach (var minion in OwnerMonster.Minions)
            {
                if (!minion.Damageable.IsAlive)
                {
                    continue;
                }

                var burrowAbility = minion.GetAbility<MonsterBurrowAbility>(false);
                if (burrowAbility == null)
                {
                    continue;
                }

                burrowAbility.ForceActivate(true, null);
            }
        }

        /// <summary>
        /// Ties deactivation to the start of the exit, so the ability counts as inactive from the
        /// moment the tell begins.
        /// </summary>
        protected override void SetupAbilityDeactivationCheck()
        {
            StartExitBurrow += () =>
            {
                IsCurrentlyActive = false;
            };
        }

        /// <summary>
        /// Started on the monster by InternalTick, and on each minion by the monster's exit.
        /// Minions are sent out first, then StartExitBurrow fires and the tell is waited on. If the
        /// unit was destroyed during the tell, the exit stops with a warning; otherwise the server
        /// and client paths run.
        /// </summary>
        public IEnumerator ExitBurrowMode(bool isFirstExecution)
        {
            TryForceMinionsToExitBurrow(isFirstExecution);
            
            StartExitBurrow.SafeInvoke(true);
            
            yield return ShowMonsterExitTell();

            if (OwningBaseUnit == null)
            {
                Debug.LogWarning("Tried to activate exit burrow on a destroyed base unit");
                yield break;
            }
            
            if (OwningBaseUnit.gameObject == null)
            {
                Debug.LogWarning("Tried to activate exit burrow on a base unit with a destroyed gameobject");
                yield break;
            }
            
            ExitBurrowServer();
            ExitBurrowClient(isFirstExecution);

            // After surfacing the unit is held at speed 0 for _burrowExitTime while the exit
            // plays.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _burrowExitTime, 0f);

            OwningBaseUnit.gameObject.SetLayerRecursively(OwningBaseUnit.IsMonster ? Layers.Monster : Layers.Minions);
        }

        /// <summary>
        /// Only a monster acts here, so a minion's own ExitBurrowMode passes straight through. Each
        /// non-null, living minion is moved to the monster and its burrow ability's ExitBurrowMode
        /// runs as a coroutine on the minion itself; this is how minions leave, since InternalTick
        /// never exits a minion.
        /// </summary>
        private void TryForceMinionsToExitBurrow(bool isFirstExecution)
        {
            if (OwningBaseUnit == null || !OwningBaseUnit.gameObject || !OwningBaseUnit)
            {
                Debug.LogError("Tried to ForceMinionsToExitBurrow but OwningBaseUnit is null or its gameObject is already destroyed");
                return;
            }

            if (!OwningBaseUnit.IsMonster)
            {
                return;
            }
            
            if (OwnerMonster == null)
            {
                return;
            }

            if (OwnerMonster.Minions == null)
            {
                return;
            }

            for (int i = 0; i < OwnerMonster.Minions.Count; i++)
            {
                var minion = OwnerMonster.Minions[i];
                
                if (minion == null)
                {
                    Debug.LogWarning("Tried to force exit burrow on null minion");
                    continue;
                }
                    
                if (!minion.Damageable.IsAlive)
                {
                    Debug.LogWarning("Tried to force exit burrow on a minion with dead damageable");
                    continue;
                }

                if (!OwningBaseUnit)
                {
                    Debug.LogWarning("Tried to force exit burrow on a minion without an owning base unit");
                    continue;
                }

                minion.transform.position = OwningBaseUnit.transform.position;
                var burrowAbility = minion.GetAbility<MonsterBurrowAbility>(false);
                if (burrowAbility == null)
                {
                    continue;
                }

                minion.StartCoroutine(burrowAbility.ExitBurrowMode(isFirstExecution));
            }
        }

        /// <summary>
        /// Freezes the unit for _tellTime and, on clients and for a monster only, plays a debris
        /// effect where it will surface; the caller waits for this to finish.
        /// </summary>
        private IEnumerator ShowMonsterExitTell()
        {
            if (_tellTime <= 0)
            {
                yield break;
            }
            
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _tellTime, 0);

            if (isClient && OwningBaseUnit.IsMonster)
            {
                if (EffectManager.Instance != null)
                {
                    EffectManager.Instance.InstantiateAndPlayEffect(EffectType.Debris, OwningBaseUnit.transform.position, 1);
                }
            }
            
            yield return new WaitForSeconds(_tellTime);
        }

        /// <summary>
        /// Returns if this component or its object is already destroyed. A monster pulls every
        /// minion onto its position again; a minion turns back on the server-only behavior tree
        /// disabled at activation.
        /// </summary>
        private void ExitBurrowServer()
        {
            if (!this || !gameObject || !transform)
            {
                return;
            }

            if (!isServer)
            {
                return;
            }

            // A dedicated server has no client path to fire ExitBurrow and apply the exit damage,
            // so it does both here. A host does them in ExitBurrowClient instead.
            if (!isClient)
            {
                ExitBurrow.SafeInvoke(true);
                ApplyDamage();
            }
            
            if (OwningBaseUnit.IsMonster)
            {
                foreach (var minion in OwnerMonster.Minions)
                {
                    minion.transform.position = OwnerMonster.transform.position;
                }
            }

            if (OwningBaseUnit.IsMinion)
            {
                var behaviorTree = OwningBaseUnit.GetComponent<ServerOnlyBehaviorTree>();
                if (behaviorTree)
                {
                    behaviorTree.EnableBehavior();
                }
            }
        }

        /// <summary>
        /// Server only: deals _exitDamage (default 10) within _exitDamageRadius (default 15) around
        /// the unit, passing the unit and the MonsterBurrow source type.
        /// </summary>
        private void ApplyDamage()
        {
            if (!isServer || OwningBaseUnit == null || !isServer && isClient && OwningBaseUnit.IsMine)
            {
                return;
            }

            DamageManager.ApplyExplosiveDamage(this, OwningBaseUnit.transform.position, _exitDamageRadius, _exitDamage, (int)DamageSourceType.MonsterBurrow, OwningBaseUnit);
        }

        /// <summary>
        /// Raises ExitBurrow and activates the model object; ExitBurrowMode passes isFirstExecution
        /// as animate, so only a first execution plays the exit trigger and effect. On a host this
        /// ApplyDamage call is the one that deals the exit damage.
        /// </summary>
        public void ExitBurrowClient(bool animate = true)
        {
            if (!isClient)
            {
                return;
            }

            ExitBurrow.SafeInvoke(true);
            OwningBaseUnit.Model.gameObject.SetActive(true);

            if (animate)
            {
                OwningBaseUnit.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.BurrowExit]);
                TryPlayExitEffect();
            }
            
            StopAllCoroutines();
            ApplyDamage();
        }

        /// <summary>
        /// Enter and exit effects play only on clients and only for monsters, so burrowing minions
        /// add no sound or effects of their own.
        /// </summary>
        private void TryPlayEnterEffect()
        {
            if (!isClient || OwningBaseUnit.IsMinion)
            {
                return;
            }

            TryPlaySound(AbilitySoundType.StartLoop);

            if (EffectManager.Instance != null)
            {
                EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.BurrowEnter, OwningBaseUnit.transform.position, 1f, true, OwningBaseUnit.transform.rotation);
            }
        }

        private void TryPlayExitEffect()
        {
            if (!isClient || OwningBaseUnit.IsMinion)
            {
                return;
            }

            TryPlaySound(AbilitySoundType.EndLoop);

            if (EffectManager.Instance != null)
            {
                EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.BurrowExit, OwningBaseUnit.transform.position, 1f, true, OwningBaseUnit.transform.rotation);
            }
        }
        
        /// <summary>
        /// Only the server or the owning client checks, and only for a monster; when active time
        /// passes enter time plus duration (4 s by default) the exit starts.
        /// </summary>
        protected override void InternalTick(bool isFirstExecution)
        {
            base.InternalTick(isFirstExecution);

            if ((!isServer && !OwningBaseUnit.IsMine) || OwningBaseUnit.IsMinion)
            {
                return;
            }
            
            if (!DidActiveTimeJustPassed(_burrowEnterTime + _burrowDuration))
            {
                return;
            }

            StartCoroutine(ExitBurrowMode(isFirstExecution));
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            OwningBaseUnit.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.BurrowEnter]);
        }
    }
}
