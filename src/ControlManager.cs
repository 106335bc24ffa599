/*
 * Singleton that owns the mobile on-screen controls and switches them on game events: they are
 * shown when the local unit spawns and hidden when it dies or the round ends. The movement stick
 * and ability buttons are also hidden while a tap-artillery weapon of the local unit waits for a
 * tap. It also sets the firing scheme that MobilePlayerInputController reads: fire-button mode
 * uses the ability buttons, and dual-stick mode uses the attack joystick. Nothing shows until
 * SetMobileControls has marked the session as mobile.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using UnityEngine;

public class ControlManager : MonoSingleton<ControlManager>
{
	// Serialized Fields
	[SerializeField] private GameObject _mobileControls;
	[SerializeField] private GameObject _fireControls;

	[SerializeField] private UltimateJoystick _movementJoystick; 
	[SerializeField] private UltimateJoystick _attackJoystick; 
	[SerializeField] private AbilityCooldownButton[] _abilityButtons;
	
	// Non Serialized fields
	
	private bool _isMobileControls;
	/// <summary>
	/// _isMobileControls is set once by SetMobileControls and gates Enable/Disable;
	/// _isMobileControlsEnabled tracks whether the controls are currently shown and limits the
	/// joystick setters.
	/// </summary>
	private bool _isMobileControlsEnabled;
	private Canvas _mobileControlsCanvas;
		
	// Properties

	public AbilityCooldownButton[] AbilityButtons => _abilityButtons;
	
	public bool IsMobileControlsEnabled => _isMobileControlsEnabled;
	/// <summary>
	/// True after SetupAbilityButtons or ClearAbilityButtons; false after SetDualSticks and before
	/// any setup.
	/// </summary>
	public bool IsFireButton { get; private set; }
	/// <summary>
	/// Unlike the next two properties, this indexes without a length check, so at least one ability
	/// button is required.
	/// </summary>
	public bool IsFireButtonClicked => _abilityButtons[0].IsClicked;
	public bool IsSecondaryFireButtonClicked => _abilityButtons.Length > 1 && _abilityButtons[1].IsClicked;
	public bool IsTertiaryFireButtonClicked => _abilityButtons.Length > 2 && _abilityButtons[2].IsClicked;
	public UltimateJoystick MovementJoystick => _movementJoystick;
	public UltimateJoystick AttackJoystick => _attackJoystick; 
	
	protected override void InternalInit()
	{
		_mobileControlsCanvas = _mobileControls.GetComponent<Canvas>();
		// Each subscription here has a matching removal in InternalOnDestroy; keep the pairs in
		// step.
		StateMachine.Base.BaseRoundOverState.RoundOverClient += OnRoundOverClient;
		PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
		Assets.Scripts.Weapons.ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient += OnTapListeningStartedClient;
		Assets.Scripts.Weapons.ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient += OnTapListeningEndedClient;
	}

	protected override void InternalOnDestroy()
	{
		StateMachine.Base.BaseRoundOverState.RoundOverClient -= OnRoundOverClient;
		PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
		Assets.Scripts.Weapons.ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient -= OnTapListeningStartedClient;
		Assets.Scripts.Weapons.ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient -= OnTapListeningEndedClient;
	}

	private void OnRoundOverClient(RoundOverData roundOverData)
	{
		DisableMobileControls();
	}

	private void OnLocalUnitSpawned()
	{
		EnableMobileControls();
		// A handler is subscribed anew on every spawn and removes itself when that unit dies.
		PlayerControllerClient.Me.Unit.Damageable.Died += DamageableOnDied;
	}

	private void DamageableOnDied(Damageable damageable)
	{
		// The handler is removed first, so an early return still leaves no handler on the old
		// unit.
		damageable.Died -= DamageableOnDied;
		// A unit replaced by a mounted one can die after its successor spawned (a client's late
		// destroy); only the death of the local unit itself hides the controls.
		var me = PlayerControllerClient.Me;
		if (me != null && me.Unit != null && damageable != me.Unit.Damageable)
		{
			return;
		}
		DisableMobileControls();
	}
	
	private void OnTapListeningStartedClient(BaseUnit ownerBaseUnit)
	{
		// Only the local client's own unit counts; tap weapons on other units are ignored.
		if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || ownerBaseUnit != PlayerControllerClient.Me.Unit)
		{
			return;
		}
		
		SetMovementJoystick(false);
		SetAbilityButtonsVisibility(false);
	}
	
	private void OnTapListeningEndedClient(BaseUnit ownerBaseUnit)
	{
		if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || ownerBaseUnit != PlayerControllerClient.Me.Unit)
		{
			return;
		}
		
		SetMovementJoystick(true);
		SetAbilityButtonsVisibility(true);
	}

	public void SetAbilityButtonsVisibility(bool isVisible)
	{
		for (int i = 0, count = _abilityButtons.Length; i < count; i++)
		{
			SetAbilityButtonVisibility(i, isVisible);
		}
	}
	
	public void SetAbilityButtons(bool isActive)
	{
		for (int i = 0, count = _abilityButtons.Length; i < count; i++)
		{
			SetAbilityButton(i, isActive);
		}
	}

	public void SetFireControls(bool isActive)
	{
		_fireControls.gameObject.SetActive(isActive);
	}
	
	public void SetMovementJoystick(bool isActive)
	{
		// The whole canvas follows the last joystick call, so hiding either stick also disables
		// the other, and showing one needs the controls enabled.
		_mobileControlsCanvas.enabled = _isMobileControlsEnabled && isActive;
		
		// The canvas group hides and blocks the stick without deactivating its object; a hidden
		// stick is reset because the mobile controller keeps polling it.
		MovementJoystick.JoytstickCanvasGroup.alpha = isActive ? 1 : 0;
		MovementJoystick.JoytstickCanvasGroup.interactable = isActive;
		MovementJoystick.JoytstickCanvasGroup.blocksRaycasts = isActive;

		if (!isActive)
		{
			MovementJoystick.ResetJoystick();
		}
	}
	
	public void SetAttackJoystick(bool isActive)
	{
		_mobileControlsCanvas.enabled = _isMobileControlsEnabled && isActive;
		
		AttackJoystick.JoytstickCanvasGroup.alpha = isActive ? 1 : 0;
		AttackJoystick.JoytstickCanvasGroup.interactable = isActive;
		AttackJoystick.JoytstickCanvasGroup.blocksRaycasts = isActive;
		
		if (!isActive)
		{
			AttackJoystick.ResetJoystick();
		}
	}

	public void SetAbilityButton(int index, bool isActive)
	{
		// An out-of-range index is ignored.
		AbilityCooldownButton abilityButton = index < AbilityButtons.Length && index >= 0 ? AbilityButtons[index] : null;
		if (abilityButton == null)
		{
			return;
		}
		
		abilityButton.SetActive(isActive);
	}

	public void SetAbilityButtonVisibility(int index, bool isVisible)
	{
		AbilityCooldownButton abilityButton = index < AbilityButtons.Length && index >= 0 ? AbilityButtons[index] : null;
		if (abilityButton == null)
		{
			return;
		}

		abilityButton.SetVisibility(isVisible);
	}
	
	public void SetupAbilityButtons(List<BaseAbility> abilities)
	{
		if (abilities == null)
		{
			return;
		}

		// Clearing every button first leaves the buttons past abilities.Count unbound.
		foreach (AbilityCooldownButton abilityButton in _abilityButtons)
		{
			abilityButton.Clear();
		}
		
		_attackJoystick.gameObject.SetActive(false);
		IsFireButton = true;

		for (int i = 0; i < abilities.Count; i++)
		{
			BaseAbility ability = abilities[i];
			// There is no bounds check here: abilities.Count must not exceed the number of
			// buttons.
			AbilityCooldownButton abilityButton = _abilityButtons[i];
			abilityButton.BindToAbility(ability);
			abilityButton.SetActive(true);
		}
	}
	
	public void ClearAbilityButtons()
	{
		foreach (AbilityCooldownButton abilityButton in _abilityButtons)
		{
			abilityButton.Clear();
		}
		
		_attackJoystick.gameObject.SetActive(false);
		IsFireButton = true;
	}
	
	public void SetupAbilityButton(BaseAbility ability, int abilityIndex)
	{
		if (ability == null)
		{
			return;
		}

		// abilityIndex must be within _abilityButtons; it is not checked.
		AbilityCooldownButton abilityButton = _abilityButtons[abilityIndex];
		abilityButton.Clear();
		
		abilityButton.BindToAbility(ability);
		abilityButton.SetActive(true);
	}

	public void SetDualSticks()
	{
		// In dual-stick mode the attack joystick both aims and fires, so every ability button is
		// deactivated.
		_attackJoystick.gameObject.SetActive(true);
		foreach (AbilityCooldownButton abilityButton in _abilityButtons)
		{
			abilityButton.SetActive(false);
		}
		IsFireButton = false;
	}

	public void SetMobileControls()
	{
		// Called from MobilePlayerInputController.InternalInit; the root is activated but stays
		// hidden until the local unit spawns.
		_isMobileControls = true;
		_mobileControls.SetActive(true);
		DisableMobileControls();
	}
	
	private void EnableMobileControls()
	{
		// Without SetMobileControls, this method and DisableMobileControls do nothing, so desktop
		// sessions ignore the spawn, death and round events.
		if (!_isMobileControls)
		{
			return;
		}
		
		_isMobileControlsEnabled = true;
		_mobileControlsCanvas.enabled = true;
		SetAbilityButtons(true);
		
		Debug.Log("ENABLED MOBILE CONTROLS CALLED");
	}
	
	private void DisableMobileControls()
	{
		if (!_isMobileControls)
		{
			return;
		}
		
		_isMobileControlsEnabled = false;
		_mobileControlsCanvas.enabled = false;
		SetAbilityButtons(false);
		
		Debug.Log("DISABLE MOBILE CONTROLS CALLED");
	}
}
