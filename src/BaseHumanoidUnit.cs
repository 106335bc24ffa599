/*
 * Abstract humanoid unit that switches on its free-mountable-unit detector only when the unit is
 * flagged as player owned. It hides the shared mountable-unit button when the local player's own
 * unit dies or its network object is destroyed. Serialization writes nothing beyond the base unit.
 */
using Assets.Scripts.Player.Controller;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
public abstract class BaseHumanoidUnit : BaseUnit
{
	[SerializeField]
	private FreeMountableUnitDetector _freeMountableUnitDetector;

	[SerializeField]
	private AudioClip _deathSound;

	public FreeMountableUnitDetector FreeMountableUnitDetector => _freeMountableUnitDetector;

	public override void FlagAsPlayerOwnedUnit()
	{
		base.FlagAsPlayerOwnedUnit();
		// The detector is an optional inspector reference, and an unassigned one is skipped.
		if ((bool)_freeMountableUnitDetector)
		{
			_freeMountableUnitDetector.gameObject.SetActive(true);
		}
	}

	public override void OnNetworkDestroy()
	{
		base.OnNetworkDestroy();
		// The button is hidden only if a local player controller exists, the unit is owned by this
		// client, and the button singleton is live.
		if (PlayerControllerClient.Me != null && IsMine && (bool)MonoSingleton<MountableUnitButton>.instance)
		{
			MonoSingleton<MountableUnitButton>.instance.Hide();
		}
	}

	protected override void UnitDiedOnClient()
	{
		base.UnitDiedOnClient();
		if (PlayerControllerClient.Me != null && IsMine && (bool)MonoSingleton<MountableUnitButton>.instance)
		{
			MonoSingleton<MountableUnitButton>.instance.Hide();
		}
	}

	private void UNetVersion()
	{
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool result = default(bool);
		bool num = base.OnSerialize(writer, forceAll);
		return result || num;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
