/*
 * Pairs an integer arena value with a sprite, set in the Unity inspector through serialized
 * private fields and exposed only through read-only properties.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UI.Social
{
	[Serializable]
	public class FriendArenaImageData
	{
		#region Fields

		[SerializeField]
		private int _maxArena;

		[SerializeField]
		private Sprite _arenaSprite;

		#endregion

		#region Properties

		public int MaxArena
		{
			get { return _maxArena; }
		}

		public Sprite ArenaSprite
		{
			get { return _arenaSprite; }
		}

		#endregion
	}
}
