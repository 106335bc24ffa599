/*
 * Monster ability that turns nearby army units into bug minions. On the server or the owning
 * client, activation locks movement and shows the range indicator for _activationDelay, then
 * briefly locks rotation and clears the active state. Only the server then queries army units in
 * range, kills each one, plays a cocoon effect on it and, after a random delay, spawns a BugMinion
 * parented to the monster at that spot. Client effects trigger the crawler's animation, a delayed
 * muzzle effect and post-activation particles timed to the same activation delay.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Abilities;
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
[RequireComponent(typeof(PhysicsCastData))]
public class HumanInfestationAbility : BaseMonsterAbility
{
    private PhysicsCastData _physicsCastData;
    [Tooltip("The amount of time delay from the user input (movement) until the ability is activated")]
    [SerializeField]
    [Range(0f, 5f)]
    private float _activationDelay = 1.5f;
    [Tooltip("The amount of time delay from the user input until mussle effect is activated")]
    [Range(0f, .5f)]
    [SerializeField]
    private float _muzzleEffectDelay = .2f;
    [Tooltip("The amount of time to lock user input (movement and rotation) after the ability is activated")]
    [SerializeField]
    [Range(0f, 5f)]
    private float _postActivationInputLock = 0.2f;

    [SerializeField]
    [Tooltip("The desired scale of the cocoon effect")]
    private Vector2 _cocoonEffectScaleRange = new Vector2(1.8f, 2.5f);
    [Tooltip("The duration of the cocoon transformation effect (until the bubble pops)")]
    [SerializeField]
    private Vector2 _transformationDurationRange = new Vector2(1.5f, 2.5f);

    /// <summary>
    /// Null when the ability model is not a BaseWeaponModel; the client effect code checks this
    /// before using weapon particles.
    /// </summary>
    protected BaseWeaponModel BaseWeaponModel
    {
        get
        {
            return BaseAbilityModel as BaseWeaponModel;
        }
    }

    protected override void Awake() {
        base.Awake();
        _physicsCastData = GetComponent<PhysicsCastData>();
    }

    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input = null) {
        if (OwningBaseUnit == null || (!isServer && !OwningBaseUnit.IsMine)) {
            return;
        }

        StartCoroutine(Infect(input));
    }

    protected override void ActivateClientEffects(PlayerInputCommandInput input) {
        
        // The cast results here and for HumanInfestationModel below are used without null checks,
        // so the owner's model must be a CrawlerModel and the ability model a
        // HumanInfestationModel.
        CrawlerModel crawlerModel = OwningBaseUnit.BaseUnitModel as CrawlerModel;
        crawlerModel.Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.HumanInfestation);
        if (BaseWeaponModel != null) {
            HumanInfestationModel humanInfestationModel = BaseAbilityModel as HumanInfestationModel;
            humanInfestationModel.SetGroundClippingPlanne(crawlerModel.GroundClippingPlaneTransform);
            StartCoroutine(ActivateMuzzleEffect(_muzzleEffectDelay));
        }
        StartCoroutine(PostActivationClientEffects());
    }

    private IEnumerator ActivateMuzzleEffect(float delay) {
        yield return new WaitForSeconds(delay);
        BaseWeaponModel.ActivateMuzzleParticleSystems(0);
    }

    /// <summary>
    /// Waits the same _activationDelay as Infect, so the post-activation particles line up with the
    /// moment the infection happens.
    /// </summary>
    private IEnumerator PostActivationClientEffects() {
        if (BaseWeaponModel == null) {
            yield break;
        }
        
        yield return new WaitForSeconds(_activationDelay);

        BaseWeaponModel.ActivatePostActivationParticleSystems();
    }

    private IEnumerator Infect(PlayerInputCommandInput input) {
        //lock unit during activation(movement and ability input)
        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
            TemporalStatModifierType.MovementLock, 
            _activationDelay + _postActivationInputLock, 
            1f);

        // The movement lock above spans the delay plus the post lock, 1.5 + 0.2 = 1.7 s by
        // default, so it ends together with the rotation lock added after the wait.
        SetRangeIndicatorForcfullyActive(true);
        
        yield return new WaitForSeconds(_activationDelay);
        
        //lock unit rotation during post activation
        OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
            TemporalStatModifierType.RotationLock,
            _postActivationInputLock,
            1f);

        SetRangeIndicatorForcfullyActive(false);

        //forcefully deactivate this ability
        IsCurrentlyActive = false;

        // The locks and the range indicator above also run on the owning client; hit detection,
        // damage and minion spawning happen only on the server.
        if (!isServer) {
            yield break;
        }
        
        List<Damageable> validHitDamageables = null;
        Vector3 castPositionFromBottom = transform.position;
        // The cast origin is moved to height 0 before the area query, whatever the unit's own
        // height.
        castPositionFromBottom.y = 0;
        validHitDamageables = AOEWeaponUtil.GetValidHitDamageables(castPositionFromBottom,
            transform.rotation, _physicsCastData, Masks.AllArmy);
        foreach (var validHitDamageable in validHitDamageables) 
        {
             // Each victim gets its own coroutine, so their random transformation delays run in
             // parallel.
             StartCoroutine(SpawnMinionCoroutine(validHitDamageable));
        }
    }

    private IEnumerator SpawnMinionCoroutine(Damageable validHitDamageable) {
        // A target that died or lost its BaseUnit after the query is skipped.
        if (!validHitDamageable.IsAlive || validHitDamageable.BaseUnit == null) {
            yield break;
        }

        // The damage is 100 times the target's starting life; a unit starting with 200 life takes
        // 20000.
        DamageManager.ApplyDamage(this, OwningBaseUnit, validHitDamageable, validHitDamageable.StartingLife * 100);

        // The same random duration is passed to the cocoon effect and used for the wait before
        // spawning, so the minion appears when the cocoon ends.
        float transformationDuration = Random.Range(_transformationDurationRange.x, _transformationDurationRange.y);

        EffectManager.Instance.PlayEffectOnClients(
            EffectType.Cocoon,
           validHitDamageable.BaseUnit.Model.transform.position,
           Random.Range(_cocoonEffectScaleRange.x, _cocoonEffectScaleRange.y),
           transformationDuration);

        yield return new WaitForSeconds(transformationDuration);

       var spawnedMinion = GameResourceSerializationManager.InstansiateUnit(UnitType.BugMinion) as BugMinion;
       spawnedMinion.SetParent(OwnerMonster);
       OwnerMonster.MinionCreated(spawnedMinion);
       // The minion is placed at the victim's transform position as read after the wait, and is
       // then spawned on the network.
       spawnedMinion.transform.position = validHitDamageable.transform.position;
       NetworkServer.Spawn(spawnedMinion.gameObject);
    }

    /// <summary>
    /// Left empty; this ability is instead deactivated by clearing IsCurrentlyActive in Infect.
    /// </summary>
    protected override void SetupAbilityDeactivationCheck() {
        //empty - noop
    }
}
