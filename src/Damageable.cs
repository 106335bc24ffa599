/*
 * Tracks an object's current and maximum life and reports each change through events. The maximum
 * comes from the dynamic amount in Awake or InitDynamicLife. Heal, Damage and their relative and
 * Set variants all write CurrentLife, whose setter keeps LifeRatio in step. Damage first lets an
 * attached Shield absorb what it can. When life reaches zero it fires the killer callback and
 * Died, then by default drops all listeners. Objects without a BaseUnit build their own health
 * bar, which is destroyed along with this component.
 */
using System;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public sealed class Damageable : MonoBehaviour
{
    [JsonProperty]
    [SerializeField] private DynamicDamageAmount _dynamicLifeAmount;
    [JsonProperty]
    [Tooltip("Should this object display a health bar when viewed by another player")]
    [SerializeField] private bool _hasHealthBar = true;
    [SerializeField] private MonsterBlood _monsterBlood;
    [SerializeField] private HitIndicationController _hitIndicationController;
    [HideInInspector] public bool ClearEventListenersOnDeath = true;

    public DynamicDamageAmount DynamicLifeAmount { get { return _dynamicLifeAmount; } }
    public event Action Healed;

    /// <summary>
    /// This is the maximum life: heals are capped by it, and LifeRatio divides by it.
    /// </summary>
    private float _startingLife;
    private bool _isInvulnerable;
    private BaseHealthBar _healthBar;
    private float _currentLife;
    private BaseUnit _baseUnit;
    private bool _ignoreShield;

    public delegate void KilledByUnit(AbilityType abilityType, BaseUnit killerUnit);

    public bool IsInvulnerable
    {
        get { return _isInvulnerable; }
    }

    public bool HasHealthBar
    {
        get { return _hasHealthBar; }
    }

    public float LifeRatio { get; private set; }

    public float CurrentLife
    {
        get { return _currentLife; }
        // Values above the maximum or below zero are logged but still stored, and LifeRatio is
        // recomputed; for example, 25 of 100 gives 0.25.
        private set
        {
            if (value > _startingLife)
            {
                Debug.LogErrorFormat("New life of {0} ({1}->{2}) is larger than StartingLife ({3})", name, _currentLife, value, _startingLife);
            }
            if (value < 0)
            {
                Debug.LogErrorFormat("CurrentLife of {0} ({1}->{2}) is smaller than 0", name, _currentLife, value);
            }
            _currentLife = value;
            LifeRatio = _currentLife / _startingLife;
        }
    }

    public bool IsAlive
    {
        get { return CurrentLife > 0; }
    }

    public float StartingLife
    {
        get { return _startingLife; }
    }

    public BaseUnit BaseUnit
    {
        get { return _baseUnit; }
    }

    public MonsterBlood MonsterBlood
    {
        get { return _monsterBlood; }
    }

    public HitIndicationController HitIndicationController
    {
        get
        {
            // A controller set in the inspector wins. Otherwise the unit model's controller is
            // used, or null when there is no unit or model.
            if (_hitIndicationController != null)
                return _hitIndicationController;

            if (BaseUnit == null || BaseUnit.BaseUnitModel == null)
                return null;

            return BaseUnit.BaseUnitModel.HitIndicationController;
        }
    }

    public event System.Action<Damageable, float> HealthChanged;
    public event System.Action<Damageable, float> MaxHealthChanged;
    private event System.Action<Damageable> _died;
    public event System.Action<Damageable> Damaged;
    public event System.Action<Damageable> DynamicLifeSet;
    public event System.Action Suicided;
    public event KilledByUnit OnKilledByUnit;

    public event System.Action<Damageable> Died
    {
        add
        {
            if (value == null)
                return;
            // Subscribing after death (a positive maximum with life at or below zero) calls the
            // handler once, right away, and does not store it, so late subscribers still see the
            // death.
            if (_startingLife > 0 && _currentLife <= 0)
            {
                value(this);
            }
            else
            {
                _died += value;
            }
        }
        remove
        {
            if (value == null || _died == null)
                return;

            _died -= value;
        }
    }

    public void SetInvulnerability(bool isInvulnerable)
    {
        _isInvulnerable = isInvulnerable;
    }

    private void Awake()
    {
        _startingLife = _dynamicLifeAmount.CalculatedDamage;
        if (_startingLife <= 0)
        {
            Debug.LogWarning("Starting life is 0 or less.", gameObject);
        }
        
        ResetHealth();
        _baseUnit = GetComponent<BaseUnit>();

        // Only objects that have no BaseUnit, are flagged for a health bar and were not given one
        // build a bar here. The bar follows the IHasUiElements target and offset when present, and
        // otherwise this transform with no offset.
        if (_baseUnit == null && _hasHealthBar && _healthBar == null)
        {
            var healthBarPrefab = Resources.Load<BaseHealthBar>("UI/Health Bar Canvas");
            _healthBar = Instantiate(healthBarPrefab);
            if (GameUIManager.instance)
                _healthBar.transform.SetParent(GameUIManager.instance.UnitCanvasContainer, false);

            var iHasUiElements = GetComponent<IHasUiElements>();
            var offset = iHasUiElements?.UiOffset ?? default(Vector3);
            var target = iHasUiElements?.FollowPivotedTarget ?? transform;
            _healthBar.SetTarget(this, target, offset);
        }       
    }

    public void SetHealthBar(BaseHealthBar healthBar)
    {
        _healthBar = healthBar;
        _healthBar.SetTarget(this, transform, default(Vector3), false, false);
    }
    
    /// <summary>
    /// Replaces the life amount, makes it the new maximum and refills life to it, so the object is
    /// at full health before DynamicLifeSet fires.
    /// </summary>
    public void InitDynamicLife(UnitMetaType unitMetaType, float amount)
    {
        _dynamicLifeAmount = new DynamicDamageAmount(unitMetaType, amount);
        ChangeMaxLife(_dynamicLifeAmount.CalculatedDamage);
       
        if (_startingLife <= 0)
        {
            Debug.LogWarning("Starting life is 0 or less.", gameObject);
        }
        
        ResetHealth();
        DynamicLifeSet.SafeInvoke(this);
    }

    public void SetHealth(float newHealth, float max)
    {
        float delta = newHealth - CurrentLife;
        // The maximum is set before life is written, so a value above the old maximum is not
        // logged as too large. The delta was already taken against the old life.
        ChangeMaxLife(max);
        CurrentLife = newHealth;

        HealthChanged.SafeInvoke(this, delta);
    }

    public void ResetHealth()
    {
        // The delta is the amount refilled; for example, from 40 of 100 it reports +60.
        float delta = _startingLife - CurrentLife;
        CurrentLife = _startingLife;

        HealthChanged.SafeInvoke(this, delta);
    }

    /// <summary>
    /// Only the maximum changes: current life is not clamped, and LifeRatio keeps its old value
    /// until life is next written.
    /// </summary>
    public void ChangeMaxLife(float newLife)
    {
        _startingLife = newLife;

        MaxHealthChanged.SafeInvoke(this, newLife);
    }

    /// <summary>
    /// Goes through Heal or Damage so their rules and events apply. A rise cannot revive a dead
    /// object or pass the maximum. A drop ignores invulnerability but can still be absorbed by a
    /// shield, and it can kill.
    /// </summary>
    public void SetHealth(float health)
    {
        float delta = health - CurrentLife;
        if (delta == 0)
            return;

        if (delta > 0)
            Heal(delta);
        else
            Damage(Mathf.Abs(delta), true);
    }

    public void Heal(float amount)
    {
        // Dead objects, non-positive amounts and full life are ignored. Otherwise the heal is cut
        // to the missing life; for example, 30 on 90 of 100 heals 10.
        if (!IsAlive
            || amount <= 0
            || CurrentLife >= StartingLife
            )
        {
            return;
        }

        float healAmount = Mathf.Clamp(amount, 0, StartingLife - CurrentLife);
        CurrentLife += healAmount;

        Healed.SafeInvoke();
        HealthChanged.SafeInvoke(this, healAmount);
    }

    public bool Damage(float damageAmount, bool ignoreInvulnerability = false, AbilityType killingAbilityType = AbilityType.None, BaseUnit damager = null)
    {
        // The !this check is Unity's test for a destroyed object. The method returns false only
        // when no damage is attempted, and true otherwise, even when a shield takes all of it.
        if (!this ||
            !IsAlive
            || damageAmount <= 0
            || (!ignoreInvulnerability && _isInvulnerable)
            )
        {
            return false;
        }

        var shield = _ignoreShield ? null : GetComponent<Shield>();
        if (shield != null)
        {
            damageAmount = shield.Damage(damageAmount);
            // When the shield absorbs everything, life is unchanged and neither HealthChanged nor
            // Damaged fires.
            if (damageAmount <= 0)
                return true;
        }

        var previousLife = CurrentLife;
        // Life never drops below zero, so the reported change is at most what was left; for
        // example, 30 damage on 20 life reports -20.
        CurrentLife = Mathf.Clamp(CurrentLife - damageAmount, 0, StartingLife);

        HealthChanged.SafeInvoke(this, CurrentLife - previousLife);
        Damaged.SafeInvoke(this);

        if (IsAlive)
            return true;

        // The killer callback needs a damager, and it runs before Died.
        if (damager != null && OnKilledByUnit != null)
        {
            OnKilledByUnit(killingAbilityType, damager);
        }

        _died.SafeInvoke(this);

        if (ClearEventListenersOnDeath)
        {
            ClearEventListeners();
        }

        return true;
    }

    public void HealRelative(float percent)
    {
        // The percent is clamped to 0..1 of the maximum; for example, 0.25 of 200 heals 50.
        Heal(StartingLife * Mathf.Clamp01(percent));
    }

    public bool DamageRelative(float percent)
    {
        return Damage(StartingLife * Mathf.Clamp01(percent));
    }

    public bool Kill(bool isSuicide = false)
    {
        if (isSuicide)
        {
            Suicided.SafeInvoke();
        }
        
        // Invulnerability is lifted and the shield bypassed so a kill always goes through.
        SetInvulnerability(false);
        _ignoreShield = true;
        try
        {
            // Damage equal to the full maximum empties any living object's life. The finally block
            // resets the shield bypass even if a listener throws.
            return DamageRelative(1);
        }
        finally
        {
            _ignoreShield = false;
        }
    }

    public void SetVisibility(bool isVisible)
    {
        if (_healthBar == null)
            return;

        _healthBar.SetVisibility(isVisible);
    }

    private void OnDestroy()
    {
        if (!SceneUtil.IsPlaying)
            return;

        // A unit destroyed while still alive is killed first, so its death listeners run before
        // they are cleared.
        if (BaseUnit && IsAlive)
        {
            Kill();
        }

        ClearEventListeners();

        if (_healthBar)
        {
            Destroy(_healthBar.gameObject);
        }
    }

    private void ClearEventListeners()
    {
        _died = null;
        HealthChanged = null;
        MaxHealthChanged = null;
        Damaged = null;
        DynamicLifeSet = null;
        Suicided = null;
        OnKilledByUnit = null;
    }
}
