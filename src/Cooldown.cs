using System;
using UnityEngine;

/// <summary>
/// The recharge every ability requires. The owner ticks it once per fixed step; it is ready when
/// nothing remains of the current cooldown, and activating it starts the whole cooldown again.
/// </summary>
public class Cooldown : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Seconds between two activations, before the cooldown ratio")]
    private float _cooldownTime = 1f;

    private float _cooldownRatio = 1f;

    private float _currentCooldown;

    public event Action Ready;
    public event Action Activated;

    /// <summary>
    /// The configured time scaled by the unit's cooldown ratio.
    /// </summary>
    public float CooldownTime
    {
        get { return _cooldownTime * _cooldownRatio; }
        set { _cooldownTime = value / _cooldownRatio; }
    }

    /// <summary>
    /// Seconds left before the next activation; never below 0. Ready is raised when it reaches 0.
    /// </summary>
    public float CurrentCooldown
    {
        get { return _currentCooldown; }
        set
        {
            bool wasReady = IsReady;
            _currentCooldown = Mathf.Max(0f, value);
            if (!wasReady && IsReady)
            {
                Ready?.Invoke();
            }
        }
    }

    public bool IsReady
    {
        get { return _currentCooldown <= 0f; }
    }

    /// <summary>
    /// 0 right after activation, 1 when ready.
    /// </summary>
    public float Readiness
    {
        get { return CooldownTime <= 0f ? 1f : 1f - Mathf.Clamp01(CurrentCooldown / CooldownTime); }
    }

    public bool TryActivate()
    {
        if (!IsReady)
        {
            return false;
        }

        CurrentCooldown = CooldownTime;
        Activated?.Invoke();
        return true;
    }

    /// <summary>
    /// One fixed step of recharge.
    /// </summary>
    public void ManualRechargeTick()
    {
        if (!IsReady)
        {
            CurrentCooldown -= Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Makes the ability ready at once.
    /// </summary>
    public void Reset()
    {
        CurrentCooldown = 0f;
    }

    /// <summary>
    /// Scales the cooldown time; the time still to wait keeps its share of the whole.
    /// </summary>
    public void SetCooldownRatio(float ratio)
    {
        CurrentCooldown *= ratio / _cooldownRatio;
        _cooldownRatio = ratio;
    }
}
