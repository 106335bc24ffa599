/*
 * Builds the desktop input command: movement from the raw keyboard axes, a firing angle from a
 * mouse-cursor raycast, and three fire flags from the left, right and middle mouse buttons.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Controls
{
	public class ComputerInputController : BasePlayerInputController
	{
		protected override PlayerInputCommandInput InternalGetInput()
		{
			var input = new PlayerInputCommandInput(GetMovementAngle(), GetFiringAngle())
			{
				IsFire1 = GetFirstButton(),
				IsFire2 = GetSecondaryButton(),
				IsFire3 = GetTertiaryButton()
			};

			return input;
		}

		private short GetMovementAngle()
		{
			// Rotating by the camera's Y rotation makes movement relative to the camera's view
			// rather than to world axes.
			Vector3 inputVector = Quaternion.Euler(0, MonoSingleton<Managers.CameraManager>.instance.CameraRotationY, 0) * new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));
			return inputVector.AsShortAngle();
		}

		private bool GetFirstButton()
		{
			return Input.GetMouseButton(0);
		}

		private bool GetSecondaryButton()
		{
			return Input.GetMouseButton(1);
		}

		private bool GetTertiaryButton()
		{
			return Input.GetMouseButton(2);
		}

		private short GetFiringAngle()
		{
			bool gotTarget = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity);
			// short.MaxValue is returned when the ray hits nothing, as the mobile controller does
			// when there is no aim.
			short firingAngle = short.MaxValue;
			if (gotTarget)
			{
				Vector3 lookAt = hit.point;
				// The hit height is dropped before the direction from the unit is taken.
				lookAt.y = 0f;
				Vector3 lookDirection = (lookAt - PlayerController.Unit.transform.position).normalized;
				firingAngle = lookDirection.AsShortAngle();
			}

			return firingAngle;
		}
	}
}
