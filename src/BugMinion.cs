/*
 * A minion whose animator follows the strength of local input, and whose model is hidden once the
 * burrow animation reports burrow entry.
 */
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using Newtonsoft.Json;

[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
[Skip]
public class BugMinion : Assets.Scripts.Units.Monster.BaseMinion
{

	public override void HandleInput(Assets.Scripts.Networking.V2.Player.PlayerInputCommandInput input, bool isFirstExecution)
	{
		base.HandleInput(input, isFirstExecution);
		this.HandleLocalPlayerMovementAnimation(input, isFirstExecution);
	}

	protected virtual void HandleLocalPlayerMovementAnimation(Assets.Scripts.Networking.V2.Player.PlayerInputCommandInput input, bool isFirstExecution)
	{
		// Animates only on clients, only on an input's first execution and only while the animator
		// object is active; later executions of the same input are skipped.
		if (!base.isClient || !isFirstExecution || !ModelAnimator.gameObject.activeSelf)
		{
			return;
		}
		// Input length is clamped to 0–1: a direction of length 0.5 gives 0.5, and one of length
		// 1.4 gives 1.
		ModelAnimator.SetFloat("Movement", UnityEngine.Mathf.Clamp01(input.MovementDirection.magnitude));
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		base.GetComponentInChildren<CrawlerAnimationListener>().EnterBurrow += this.OnEnterBurrow;
	}

	private void OnEnterBurrow()
	{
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
