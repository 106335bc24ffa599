/*
 * Keeps a serialized array of networked game states, filled by Unity's editor Reset from this
 * object and its children.
 */
using Assets.Scripts.StateMachine.Base;
using UnityEngine;

namespace Assets.Scripts.StateMachine
{
	public class StatesHolder : MonoBehaviour
	{
		public BaseNetworkedGameState[] States
		{
			get
			{
				return this._states;
			}
		}

		private void Reset()
		{
			this._states = base.GetComponentsInChildren<BaseNetworkedGameState>();
		}

		[SerializeField]
		private BaseNetworkedGameState[] _states;
	}
}
