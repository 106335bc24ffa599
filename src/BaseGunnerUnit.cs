/*
 * Abstract unit that caches its networked gunner component on Awake and stores the networked
 * mountable unit it is attached to. On the client it hides the shared mountable-unit button when
 * the unit dies or its network object is destroyed. Serialization adds no state of its own.
 */
using Assets.Scripts.Units.Network;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(BaseNetworkedGunner))]
public abstract class BaseGunnerUnit : BaseUnit
{
	private BaseNetworkedGunner _networkedGunnerUnit;
	private BaseNetworkedMountableUnit _networkedMountableUnit;

	public BaseNetworkedMountableUnit NetworkedMountableUnit => _networkedMountableUnit;

	public BaseNetworkedGunner NetworkedGunnerUnit => _networkedGunnerUnit;

	protected override void Awake()
	{
		base.Awake();
		// The class's RequireComponent attribute keeps this component present, so
		// NetworkedGunnerUnit is set after Awake.
		_networkedGunnerUnit = GetComponent<BaseNetworkedGunner>();
	}

	public virtual void AttachToMountableUnit(BaseNetworkedMountableUnit mountableUnit)
	{
		_networkedMountableUnit = mountableUnit;
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		// Hides the button at death rather than waiting for network destruction; both paths end in
		// the same Hide call.
		Damageable.Died += delegate
		{
			DisableButton();
		};
	}

	public override void OnNetworkDestroy()
	{
		base.OnNetworkDestroy();
		DisableButton();
	}

	[Client]
	private void DisableButton()
	{
		if (!NetworkClient.active)
		{
			UnityEngine.Debug.LogWarning((object)"[Client] function 'System.Void BaseGunnerUnit::DisableButton()' called on server");
		}
		else
		{
			// Only the owner's unit touches the shared button, and only when the singleton exists.
			if (IsMine && (bool)MonoSingleton<MountableUnitButton>.instance)
			{
				MonoSingleton<MountableUnitButton>.instance.Hide();
			}
		}
	}

	private void UNetVersion()
	{
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool result = default(bool);
		bool num = base.OnSerialize(writer, forceAll);
		// result is always false, so this returns the base's answer.
		return result || num;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
