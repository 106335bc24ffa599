/*
 * Tutorial version of the unit-selection state in which all four enter and exit hooks are
 * overridden with empty bodies and carry no role check, so entering or leaving it does no work
 * here; serialization defers to the base class.
 */
using Assets.Scripts.StateMachine.Base;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialUnitSelectionState : BaseUnitSelectionState
	{
		protected override void OnServerEnter()
		{
		}

		protected override void OnServerExit()
		{
		}

		protected override void OnClientEnter()
		{
		}

		protected override void OnClientExit()
		{
		}

		private void UNetVersion()
		{
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool result = default(bool);
			bool flag = base.OnSerialize(writer, forceAll);
			return result || flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}
	}
}
