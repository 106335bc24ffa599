/*
 * Shared base class for the player input controllers. Awake finds the PlayerControllerClient, and
 * GetInput asks the subclass for a command, then adds the active artillery crosshair's position
 * and the tap flag.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;

public abstract class BasePlayerInputController : MonoBehaviour
{
	protected PlayerControllerClient PlayerController;
	
	protected void Awake()
	{
		PlayerController = GetComponent<PlayerControllerClient>();
		if(PlayerController == null)
		{
			Debug.LogWarning("BasePlayerInputController with no player controller attached.", gameObject);
			// InternalInit still runs after the component is disabled.
			enabled = false;
		}
		
		InternalInit();
	}
	
	protected virtual void InternalInit() { }

	protected abstract PlayerInputCommandInput InternalGetInput();

	public PlayerInputCommandInput GetInput()
	{
		PlayerInputCommandInput input = InternalGetInput();

		// Target is only set while the local crosshair object is active.
		if (ArtilleryCrosshair.MyCrosshair != null && ArtilleryCrosshair.MyCrosshair.gameObject.activeSelf)
		{
			input.Target = ArtilleryCrosshair.MyCrosshair.transform.position.ToVector2();
		}

		input.DidTap = Input.GetMouseButtonDown(0);
		
		return input;
	}
}
