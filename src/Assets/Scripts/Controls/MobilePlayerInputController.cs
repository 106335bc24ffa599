/*
 * Builds the touch input command from ControlManager's joysticks and ability buttons, with
 * movement and aim rotated by the camera's Y rotation. GetFiringAngle stores the attack stick's
 * magnitude in _aimMagnitude, which turns on all three fire flags while the stick is deflected.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Controls
{
	public class MobilePlayerInputController : BasePlayerInputController 
	{
		private const float MIN_AIM_MAGNITUDE = 0.1f;
		private float _aimMagnitude;
		
		protected override void InternalInit()
		{
			base.InternalInit();
			ControlManager.instance.SetMobileControls();
		}

		protected override PlayerInputCommandInput InternalGetInput()
		{
			// Constructor arguments run before the initializer, so GetFiringAngle updates
			// _aimMagnitude before the fire getters read it.
			var input = new PlayerInputCommandInput(GetMovementAngle(), GetFiringAngle())
			{
				IsFire1 = GetFirstButton(),
				IsFire2 = GetSecondaryButton(),
				IsFire3 = GetTertiaryButton(),
				ClientOnlyMovementMagnitude = ControlManager.instance.MovementJoystick.GetDistance()
			};
			return input;
		}

		private short GetMovementAngle()
		{
			Vector2 inputVector = ControlManager.instance.MovementJoystick.GetPosition();
			// Deflections under 0.01 count as no movement.
			if (inputVector.magnitude < 0.01f)
			{
				inputVector = Vector2.zero;
			}
			
			return (Quaternion.Euler(0, MonoSingleton<Managers.CameraManager>.instance.CameraRotationY, 0) * inputVector.AsVector3()).AsShortAngle();
		}

		private bool GetFirstButton()
		{
			return ControlManager.instance.IsFireButton && ControlManager.instance.IsFireButtonClicked || _aimMagnitude > 0f;
		}

		private bool GetSecondaryButton()
		{
			return ControlManager.instance.IsFireButton && ControlManager.instance.IsSecondaryFireButtonClicked || _aimMagnitude > 0f;
		}

		private bool GetTertiaryButton()
		{
			return ControlManager.instance.IsFireButton && ControlManager.instance.IsTertiaryFireButtonClicked || _aimMagnitude > 0f;
		}

		private short GetFiringAngle()
		{
			// In fire-button mode there is no stick aim, and zeroing _aimMagnitude leaves the
			// flags to the ability buttons alone.
			if (ControlManager.instance.IsFireButton)
			{
				_aimMagnitude = 0f;
				return short.MaxValue;
			}
			
			Vector2 inputVector = ControlManager.instance.AttackJoystick.GetPosition();
			// A held stick at its centre becomes (0.1, 0): magnitude 0.1 sets the fire flags but
			// fails the strict > 0.1 test, so no angle is sent.
			if (inputVector == Vector2.zero && ControlManager.instance.AttackJoystick.GetJoystickState())
			{
				inputVector = new Vector2(MIN_AIM_MAGNITUDE, 0f);
			}
			
			short firingAngle = short.MaxValue;
			// These getters still read the previous call's _aimMagnitude, which is only updated
			// below.
			if ((GetFirstButton() || GetSecondaryButton()) && inputVector.magnitude > MIN_AIM_MAGNITUDE)
			{
				firingAngle = (Quaternion.Euler(0, MonoSingleton<Managers.CameraManager>.instance.CameraRotationY, 0) * inputVector.AsVector3()).AsShortAngle();
			}
			
			_aimMagnitude = inputVector.magnitude;

			return firingAngle;
		}
	}
}
