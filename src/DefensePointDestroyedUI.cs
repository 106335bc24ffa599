/*
 * Shows or hides a text label announcing a destroyed defense point on a client. OnStartClient
 * subscribes to static events. The label appears when the destruction animation finishes while the
 * game is running, and hides when the local unit spawns, the unit selection screen opens or the
 * client disconnects. OnDestroy removes every one of these subscriptions.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class DefensePointDestroyedUI : NetworkBehaviour
{
    [SerializeField]
    private Text _defensePointDestroyedText;

    public override void OnStartClient()
    {
        base.OnStartClient();

        Init();
    }

    private void OnLocalPlayerControllerAssigned()
    {
        PlayerControllerClient.Me.UnitSelectionControllerClient.UnitSelectionScreenShown += Hide;
    }

    private void Init()
    {
        // The selection-screen hook needs the local PlayerControllerClient, so adding it waits for
        // LocalPlayerControllerAssigned.
        PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;        
        PlayerControllerClient.LocalUnitSpawned += Hide;
        DefensePoint.DestructionAnimationComplete += OnDestructionAnimationComplete;
        WelrenexNetworkManager.ClientDisconnectedFromServer += OnClientDisconnectedFromServer;
    }

    private void OnClientDisconnectedFromServer()
    {
        Hide();
    }

    private void OnDestructionAnimationComplete()
    {
        if (!CobraStateMachine.Instance.GameState.IsRunningState())
        {
            return;
        }
        Show();
    }

    public void Show()
    {
        // Players controlling a monster never see the label. When Me or its Unit is null, this
        // check is skipped and the label can still show.
        if (PlayerControllerClient.Me != null
            && PlayerControllerClient.Me.Unit != null
            && PlayerControllerClient.Me.Unit.Type.IsUnitTypeMonster())
        {
            return;
        }
        
        // The label appears only during Intermission, even if the destruction event arrives in
        // another running state.
        if (CobraStateMachine.Instance.GameState != GameStateType.Intermission)
        {
            return;
        }
        _defensePointDestroyedText.enabled = true;
    }

    public void Hide()
    {
        _defensePointDestroyedText.enabled = false;
    }

    private void ClearEventListeners()
    {
        PlayerControllerClient.LocalUnitSpawned -= Hide;
        PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
        DefensePoint.DestructionAnimationComplete -= OnDestructionAnimationComplete;
        WelrenexNetworkManager.ClientDisconnectedFromServer -= OnClientDisconnectedFromServer;
        // Me or its selection controller may already be gone at destroy time, hence the guard
        // before removing that handler.
        if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitSelectionControllerClient != null)
        {
            PlayerControllerClient.Me.UnitSelectionControllerClient.UnitSelectionScreenShown -= Hide;
        }
    }

    private void OnDestroy()
    {
        ClearEventListeners();
    }
}
