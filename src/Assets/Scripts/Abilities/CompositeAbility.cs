/*
 * Groups child abilities under one activation. Start gives each nested ability this ability's
 * owner unit and network identity, and makes this its owning ability. Activation force-activates
 * every nested ability with null input. Each tick runs the composite's own tick and then ticks
 * every nested ability. TryStopNestedBaseAbilities lets subclasses stop the nested abilities.
 */
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using Assets.Scripts.Networking.V2.Player;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public class CompositeAbility : BaseAbility
	{
		[Tooltip("An array of abilities to be aggregated under this composite ability")]
		[SerializeField]
		private BaseAbility[] _baseAbilities;
		public BaseAbility[] Abilities => _baseAbilities;

		protected override void Start()
		{
			// setup self
			base.Start();

			// An empty array only logs an error: Start returns early and activation then does
			// nothing.
			if (_baseAbilities.Length == 0)
			{
				Debug.LogErrorFormat("No Base Abilities configured under composibile ability: {0}", gameObject.name);
				return;
			}

			// setup nested abilities
			foreach (BaseAbility nestedAbility in _baseAbilities)
			{
				nestedAbility.OverrideOwner(OwningBaseUnit, false);
				nestedAbility.OverrideOwningNetworkIdentity(OwningNetworkIdentity);

				// gives state to composite ability over inner abilities by hijacking their "owning ability" pointer
				nestedAbility.SetOwningAbility(this);
			}
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			TryActivateNestedBaseAbilities(isFirstExecution);
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			// no effects to apply to a parent activation
		}

		protected virtual void TryActivateNestedBaseAbilities(bool isFirstExecution)
		{
			if (_baseAbilities.Length == 0)
			{
				return;
			}

			foreach (BaseAbility nestedAbility in _baseAbilities)
			{
				// Null input means nested abilities never see the player's command input.
				nestedAbility.ForceActivate(isFirstExecution, null);
			}
		}

		protected virtual void TryStopNestedBaseAbilities(bool isFirstExecution)
		{
			if (_baseAbilities.Length == 0)
			{
				return;
			}

			foreach (BaseAbility nestedAbility in _baseAbilities)
			{
				nestedAbility.StopLogic(isFirstExecution);
			}
		}

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			// Nested abilities tick in array order, after the composite's own tick.
			foreach (BaseAbility ability in Abilities)
			{
				ability.Tick(isFirstExecution);
			}
		}
	}
}
