/*
 * Shows the respawn countdown panel, which hides itself when its TimerText finishes, and lets the
 * local player request a unit spawn.
 */
using UnityEngine;
using Assets.Scripts.Player.Controller;

public class RespawnUI : MonoBehaviour
{
    [SerializeField]
    private TimerText _timer;

    public void StartCountdown(int time)
    {
        Debug.Log("Show respawn countdown");

        gameObject.SetActive(true);
        _timer.StartCountdown(time, () => { gameObject.SetActive(false); }, true, 1.0f / 5.0f, 1.0f - 1.0f / 5.0f);
    }

    public void StopCountdown()
    {
        _timer.StopCountdown();
    }

    public void ChangeUnitClicked()
    {
        // Does nothing when there is no local player controller.
        if (PlayerControllerClient.Me == null) return;

        PlayerControllerClient.Me.OwningProxy.CallCmdRequestUnitSpawn();
    }
}
