/*
 * Drives the local player's and the squad mate's profile panels from game events. Awake only waits
 * for the local player controller. Once that is assigned, the handler subscribes to game state,
 * squad status, score and unit spawn events and registers a handler for squad member unit messages
 * on the controller's server connection. The handlers then forward unit, death, rank and squad
 * changes to the two ProfileUI panels, and OnDestroy removes every subscription.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;

/// <summary>
/// Manager that holds the reference for all In Game UI Elements related to players/units profiles
/// </summary>
public class ProfileUIManager : MonoBehaviour {
    [SerializeField]
    private ProfileUI _localPlayerProfile;

    [SerializeField]
    private ProfileUI _squadMateProfile;

    [Tooltip("The container holding the lobby/pick unit buttons")]
    [SerializeField]
    private RectTransform _buttons;

    [SerializeField]
    [Tooltip("How much to move the buttons on the X axis when we are in a squad")]
    [Range(0, 500)]
    private float _buttonSquadBuffer = 100;

    private void Awake()
    {
        PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
    }

    private void OnDestroy()
    {
        PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
        PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
        CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        // The manager instances may already be gone during shutdown, so they are checked before
        // unsubscribing.
        if (SessionFriendsManager.Instance) { SessionFriendsManager.Instance.FriendStatusChangedClient -= OnFriendStatusChangedClient; }
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.ReceivedInGameScore -= OnReceivedInGameScore;    
        }
    }

    private void OnLocalPlayerControllerAssigned() {
        //Forces the unit profile ui to update when there is a state change.
        CobraStateMachine.GameStateChanged += OnGameStateChanged;
        SessionFriendsManager.Instance.FriendStatusChangedClient += OnFriendStatusChangedClient;
        ScoreManager.Instance.ReceivedInGameScore += OnReceivedInGameScore;
        PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
        PlayerControllerClient.Me.connectionToServer.RegisterHandler((short)GameNetworkMessageType.SquadMemberUnitEvent, OnReceivedSquadMemberUnitEvent);
    }

    private void OnGameStateChanged(GameStateType gameStateType)
    {
        // Only a round restart clears the portraits; all other state changes are ignored.
        if (gameStateType != GameStateType.RestartRound)
        {
            return;
        }
        
        _localPlayerProfile.HideUnit();
        _squadMateProfile.HideUnit();
    }

    private void OnLocalUnitSpawned() {
        var unit = PlayerControllerClient.Me.Unit;
        
        // Mounted units don't have any profile UI
        if (unit.Type.IsMountedUnitType()) {
            return;
        }
        _localPlayerProfile.SetUnit(unit.Type);
        // The death hook gives the local frame its dead look once this unit dies.
        unit.Damageable.Died += damageable => {
            _localPlayerProfile.SetDead();
        };
    }

    private void OnFriendStatusChangedClient(String friendName, InSessionFriendType friendType, InSessionFriendStatusType status) {
        if (friendType != InSessionFriendType.SquadMate) {
            return;
        }

        // Any status other than Joined hides the squad mate panel.
        var isActive = (status == InSessionFriendStatusType.Joined);

        _squadMateProfile.gameObject.SetActive(isActive);
        _squadMateProfile.SetEdgeVisibility(isActive);
        _localPlayerProfile.SetEdgeVisibility(!isActive);

        var pos = _buttons.anchoredPosition;
        // With the default buffer of 100, the buttons sit at x = 100 while a squad mate is joined
        // and return to x = 0 otherwise; only x changes.
        pos.x = isActive ? _buttonSquadBuffer : 0;
        _buttons.anchoredPosition = pos;
    }

    private void OnReceivedSquadMemberUnitEvent(NetworkMessage netMsg) {
        var msgContent = netMsg.ReadMessage<SquadMemberUnitMessage>();

        // The message alone decides the panel: alive sets the unit portrait and frame, and
        // otherwise the dead look is applied.
        if (msgContent.IsAlive) {
            _squadMateProfile.SetUnit(msgContent.UnitType);
        }
        else {
            _squadMateProfile.SetDead();
        }
    }

    private void OnReceivedInGameScore(byte[] relativeRank, byte totalPlayers) {
        // Index 0 is the local player's rank and must exist; a second entry, when present, is the
        // squad mate's rank.
        _localPlayerProfile.SetRank(relativeRank[0], totalPlayers);
        if (relativeRank.Length > 1) {
            _squadMateProfile.SetRank(relativeRank[1], totalPlayers);
        }
    }
}
