/*
 * Drives a screen damage overlay from the local unit's health through an Animator bool and a flash
 * trigger. Each time a local unit spawns, the component subscribes to that unit's health and death
 * events. Health below the threshold keeps the overlay on, and death turns it off. OnDestroy
 * removes only the static spawn subscription.
 */
using System;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SelfDamageIndicationUI : MonoBehaviour
{
	private Animator _damagedAnimator;
	/// <summary>
	/// Hashes are computed once, and the same hashes are passed to the animator on every health
	/// change.
	/// </summary>
	private readonly int _isDamagedBoolHash = Animator.StringToHash("Damaged");
	private readonly int _flashDamageTrigger = Animator.StringToHash("Flash");

	[Tooltip("Indicates the percentage health, that under which damaged overlay is displayed")] [Range(0, 1f)] [SerializeField]
	private float _damagedOverlayDisplayHealthThreshold = 0.66f;

	private void Awake()
	{
		_damagedAnimator = GetComponent<Animator>();

		PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;
	}

	private void PlayerControllerClientOnLocalUnitSpawned()
	{
		PlayerControllerClient.Me.Unit.Damageable.HealthChanged += LocalUnitHealthChanged;
		PlayerControllerClient.Me.Unit.Damageable.Died += LocalUnitDied;
	}

	private void LocalUnitDied(Damageable damageable)
	{
		SetDamagedOverlayVisible(false);
	}

	private void SetDamagedOverlayVisible(bool isDamaged)
	{
		if (_damagedAnimator == null)
		{
			return;
		}

		_damagedAnimator.TrySetBool(_isDamagedBoolHash, isDamaged);
	}

	private void LocalUnitHealthChanged(Damageable damageable, float lifeDelta)
	{
		if (_damagedAnimator == null)
		{
			return;
		}

		// With the default 0.66: a LifeRatio of 0.5 turns the overlay on; 0.8 after a loss
		// (negative delta) only flashes; 0.8 after a gain or zero delta turns it off.
		if (damageable.LifeRatio < _damagedOverlayDisplayHealthThreshold)
		{
			SetDamagedOverlayVisible(true);
		}
		else if (lifeDelta < 0)
		{
			_damagedAnimator.TrySetTrigger(_flashDamageTrigger);
		}
		else
		{
			SetDamagedOverlayVisible(false);
		}
	}

	private void OnDestroy()
	{
		PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;
	}
}
