/*
 * Pairs an influence-map mask type with a float multiplier; Serializable lets Unity save it inside
 * other objects.
 */
using System;
using Assets.Scripts.AI.Influence_Maps;
using UnityEngine;

namespace AI.Behaviors
{
	[Serializable]
	public struct MaskMultiplayer
	{
		public MaskType Type;

		public float Multiplier;
	}
}
