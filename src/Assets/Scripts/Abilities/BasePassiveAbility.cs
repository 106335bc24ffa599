/*
 * Base for passive abilities; Awake takes the BaseUnit from the root object of this hierarchy.
 */
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	public abstract class BasePassiveAbility : MonoBehaviour
	{
		protected BaseUnit OwningBaseUnit { get; private set; }
		
		protected virtual void Awake()
		{
			OwningBaseUnit = transform.root.GetComponent<BaseUnit>();
		}
	}
}
