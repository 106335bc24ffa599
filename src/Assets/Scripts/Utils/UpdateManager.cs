/*
 * Forwards the sibling PreUpdateManager's pre-update event through this singleton's own
 * OnPreUpdate event. RequireComponent ensures the sibling exists when InternalInit looks it up.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Utils
{
	[RequireComponent(typeof(PreUpdateManager))]
	public class UpdateManager : MonoSingleton<UpdateManager>
	{
		public event Action OnPreUpdate;

		private void Cleanup()
		{
			// Clearing the event releases every subscriber once the singleton is destroyed.
			OnPreUpdate = null;
		}

		protected override void InternalInit()
		{
			var preUpdateManager = GetComponent<PreUpdateManager>();
			preUpdateManager.OnPreUpdate += OnPreUpdateCalled;
		}

		private void OnPreUpdateCalled()
		{
			OnPreUpdate.SafeInvoke();
		}

		protected override void InternalOnDestroy()
		{
			Cleanup();
		}
	}
}
