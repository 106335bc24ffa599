/*
 * Debug-only in-game panel. Its buttons forward to the local player's owning proxy commands for
 * killing monsters, destroying defense points and simulating a disconnect, and it also toggles
 * camera stats logging and SegmentManager's white city mode. Opening it is refused outside debug
 * mode.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.UI;

public class InGameDebugPanelUI : MonoBehaviour {

	[SerializeField] private Button _killMonstersButton;
	[SerializeField] private Button _destroyPortalButton;
	[SerializeField] private Toggle _cameraLogToggle;
	[SerializeField] private Button _forceDisconnectButton;
	[SerializeField] private Button _whiteCityModeButton;

	public void OpenDebugPanel()
	{
		if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
		{
			Debug.LogError("Ingame debug panel can only be opened in Debug Mode");
			return;
		}

		gameObject.SetActive(true);

		// The disconnect button shows only when a local player exists.
		_forceDisconnectButton.gameObject.SetActive(PlayerControllerClient.Me != null);
	}

	public void CloseDebugPanel()
	{
		gameObject.SetActive(false);
	}

	public void KillMonstersClicked()
	{
		// These handlers require a local player, since Me is dereferenced directly.
		PlayerControllerClient.Me.ServerController.OwningProxy.CallCmdForceKillMonsters();
	}

	public void DestroyPortalClicked()
	{
		PlayerControllerClient.Me.ServerController.OwningProxy.CallCmdForceKillDefensePoints();
	}

	public void ForceDisconnect()
	{
		PlayerControllerClient.Me.ServerController.OwningProxy.CallCmdSimulateDisconnection();
	}

	public void CameraDebugToggleClicked()
	{
		// The toggle's state at click time decides whether logging starts or stops.
		if (_cameraLogToggle.isOn)
		{
			CameraManager.instance.LogCameraStats(0.6f);
		}
		else
		{
			CameraManager.instance.StopLogCameraStats();
		}
	}

	public void ToggleWhiteCityMode()
	{
		SegmentManager.ToggleWhiteCityMode();
	}
}
