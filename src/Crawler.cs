/*
 * A monster that hides its model on clients when the child animation listener reports burrow
 * entry.
 */
using Assets.Scripts.Units.Monster;
using Beebyte.Obfuscator;
using Newtonsoft.Json;

[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
[Skip]
public class Crawler : BaseMonster
{

	public override void OnStartClient()
	{
		base.OnStartClient();
		base.GetComponentInChildren<CrawlerAnimationListener>().EnterBurrow += this.OnEnterBurrow;
	}

	private void OnEnterBurrow()
	{
		// The model object stays inactive after this, because nothing in this class shows it
		// again.
		this.Model.gameObject.SetActive(false);
	}

	public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
	{
		bool flag = default(bool);
		return flag | base.OnSerialize(writer, forceAll);
	}

	private void UNetVersion()
	{
	}

	public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
