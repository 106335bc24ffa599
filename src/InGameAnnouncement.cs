/*
 * Shows timed banner announcements while a game is running. On the server, monster deaths and
 * portal destructions become RPCs sent to clients. On clients, friend and squad status changes are
 * formatted locally. All paths, including TryPlayMessage, go through InternalTryPlayMessage: it
 * drops messages outside the Running state, plays one at once when idle, and queues it while a
 * banner is showing. Each banner fades in, holds and fades out, then pulls the next queued
 * message, with _isPlaying as the shared flag gating this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.World;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class InGameAnnouncement : NetworkBehaviour
{
	[SerializeField] private Image _backgroundImage;
	[SerializeField] private Text _announcementText;

	/// <summary>
	/// _displayTime is passed to WaitForSeconds, so it is in seconds; Range only limits the
	/// inspector value.
	/// </summary>
	[Range(0, 2)]
	[SerializeField] private float _fadeInTime = 1.0f;
	[Range(0, 2)]
	[SerializeField] private float _fadeOutTime = 1.0f;
	[Range(1, 6)]
	[SerializeField] private float _displayTime = 3.0f;

	[SerializeField] private Color _positiveBackgroundColor;
	[SerializeField] private Color _positiveTextColor;
	[SerializeField] private Color _positiveTextBorderColor;

	[SerializeField] private Color _negativeBackgroundColor;
	[SerializeField] private Color _negativeTextColor;
	[SerializeField] private Color _negativeTextBorderColor;

	/// <summary>
	/// Each {0} is filled by string.Format; _squadTimedOut has no placeholder and is shown as is.
	/// </summary>
	[TextArea]
	[SerializeField] private string _monsterKilledText = "{0} MONSTER\n<size=65>DEFEATED</size>";
	[TextArea]
	[SerializeField] private string _portalDestroyedText = "{0} BARRICADE\n<size=65>DESTROYED</size>";
	[TextArea]
	[SerializeField] private string _friendJoinGame = "FRIEND {0}\n<size=65>JOINED!</size>";
	[TextArea]
	[SerializeField] private string _friendLeftGame = "FRIEND {0}\n<size=65>LEFT!</size>";
	[TextArea]
	[SerializeField] private string _squadJoinGame = "{0} JOINED\n<size=65>SQUAD!</size>";
	[SerializeField][TextArea]
	private string _squadLeftGame = "{0} LEFT\n<size=65>SQUAD!</size>";
	[TextArea]
	[SerializeField] private string _squadTimedOut = "SQUAD MATE\nTIMED OUT!";
	
	/// <summary>
	/// Holds messages that arrive while a banner plays, replayed in arrival order.
	/// </summary>
	private readonly Queue<QueuedMessage> _queuedMessages = new Queue<QueuedMessage>();

	[SerializeField] private CanvasGroup _canvasGroup;

	/// <summary>
	/// Counts portals destroyed since the last game state change; the third one destroyed passes 3
	/// to AddOrdinalToNumber.
	/// </summary>
	private int _portalDestroyedCounter;
	private bool _isPlaying;

	#region Lifetime

	public override void OnStartServer()
	{
		base.OnStartServer();

		// Server-side subscriptions only; the friend-status subscription is made in OnStartClient.
		Portal.ServerPortalDestroyed += OnServerPortalDestroyed;
		MonsterSpawnManager.Instance.MonsterDiedOnServer += OnMonsterDiedOnServer;
		CobraStateMachine.GameStateChanged += OnGameStateChanged;
	}

	private void OnGameStateChanged(GameStateType gameStateType)
	{
		// Any state change also cuts the banner currently showing on clients, but messages already
		// queued stay queued; _isPlaying is cleared so later messages can play.
		_portalDestroyedCounter = 0;
		if (isClient)
		{
			StopAllCoroutines();
			_isPlaying = false;
			_canvasGroup.alpha = 0;
		}
	}

	[Server]
	private void OnMonsterDiedOnServer(UnitType unitType)
	{
		// Checking the state here means no RPC is sent outside Running; clients check again in
		// InternalTryPlayMessage.
		if (CobraStateMachine.Instance.GameState != GameStateType.Running)
		{
			return;
		}

		// Army marks who sees good news: clients whose unit meta type is Army get the positive
		// colors.
		CallRpcShowAnnouncement(string.Format(_monsterKilledText, unitType.ToString().ToUpper()), UnitMetaType.Army);
	}

	[Server]
	private void OnServerPortalDestroyed(Portal portal)
	{
		if (CobraStateMachine.Instance.GameState != GameStateType.Running)
		{
			return;
		}

		_portalDestroyedCounter++;
		// Passing Monster means a destroyed portal shows as positive for Monster-type players and
		// negative for the rest.
		CallRpcShowAnnouncement(string.Format(_portalDestroyedText, StringUtil.AddOrdinalToNumber(_portalDestroyedCounter)), UnitMetaType.Monster);
	}

	private void OnDestroy()
	{
		Portal.ServerPortalDestroyed -= OnServerPortalDestroyed;
		CobraStateMachine.GameStateChanged -= OnGameStateChanged;

		if (SessionFriendsManager.Instance)
		{
			SessionFriendsManager.Instance.FriendStatusChangedClient -= OnFriendStatusChangedClient;
		}

		if (MonsterSpawnManager.Instance)
		{
			MonsterSpawnManager.Instance.MonsterDiedOnServer -= OnMonsterDiedOnServer;
		}
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		_canvasGroup.alpha = 0;

		SessionFriendsManager.Instance.FriendStatusChangedClient += OnFriendStatusChangedClient;
	}

	[Client]
	private void OnFriendStatusChangedClient(string friendName, InSessionFriendType friendType, InSessionFriendStatusType status)
	{
		string message;

		switch (friendType)
		{
			case InSessionFriendType.Friend:
				// Any status other than Joined, including TimedOut, uses the left text for
				// friends.
				message = status != InSessionFriendStatusType.Joined ? _friendLeftGame : _friendJoinGame;
				message = string.Format(message, friendName);
				break;
			case InSessionFriendType.SquadMate:
				if (status == InSessionFriendStatusType.TimedOut)
				{
					message = _squadTimedOut;
				}
				else
				{
					message = status != InSessionFriendStatusType.Joined ? _squadLeftGame : _squadJoinGame;
					message = string.Format(message, friendName);
				}
				break;
			default:
				// An unknown friend type throws before any message is played.
				throw new ArgumentException(string.Empty, "friendType");
		}

		// Only Joined shows in positive colors.
		InternalTryPlayMessage(message, status == InSessionFriendStatusType.Joined);
	}

	#endregion

	#region Public methods

	[ClientRpc]
	private void RpcShowAnnouncement(string message, UnitMetaType goodForMetaType)
	{
		if (string.IsNullOrEmpty(message))
		{
			return;
		}

		// With no local player or unit, the message is treated as positive.
		bool isFriendlyUnit = PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.MetaType == goodForMetaType;

		InternalTryPlayMessage(message, isFriendlyUnit);
	}

	/// <summary>
	/// Shows an arbitrary message in-game
	/// </summary>
	[Client]
	public void TryPlayMessage(string message, bool isGoodForPlayer)
	{
		InternalTryPlayMessage(message, isGoodForPlayer);
	}

	private void InternalTryPlayMessage(string message, bool isGoodForPlayer)
	{
		if (CobraStateMachine.Instance.GameState != GameStateType.Running)
		{
			return;
		}

		if (_isPlaying)
		{
			_queuedMessages.Enqueue(new QueuedMessage(message, isGoodForPlayer));
		}
		else
		{
			PlayMessage(message, isGoodForPlayer);
		}
	}

	private void PlayMessage(string message, bool isGoodForPlayer)
	{
		_isPlaying = true;
		// Alpha is reset so the fade always starts from invisible, even when a queued message
		// follows directly.
		_canvasGroup.alpha = 0;
		_announcementText.text = message;

		if (isGoodForPlayer)
		{
			_backgroundImage.color = _positiveBackgroundColor;
			_announcementText.color = _positiveTextColor;
		}
		else
		{
			_backgroundImage.color = _negativeBackgroundColor;
			_announcementText.color = _negativeTextColor;
		}

		// Stops any animation already running so two fades never write alpha at once.
		StopAllCoroutines();
		StartCoroutine(AnimateAnnouncement());
	}

	#endregion

	#region Private and Protected methods

	[Client]
	private IEnumerator AnimateAnnouncement()
	{
		yield return FastTween.Tween(0, 1, _fadeInTime, alpha => _canvasGroup.alpha = alpha);
		yield return new WaitForSeconds(_displayTime);
		yield return FastTween.Tween(1, 0, _fadeOutTime, alpha => _canvasGroup.alpha = alpha);

		// The flag is cleared before dequeuing so the next PlayMessage can set it again; with an
		// empty queue the banner stays idle.
		_isPlaying = false;

		TryDequeue();
	}

	private void TryDequeue()
	{
		if (_queuedMessages.Count == 0)
		{
			return;
		}

		var queuedMessage = _queuedMessages.Dequeue();
		PlayMessage(queuedMessage.Message, queuedMessage.IsGoodForPlayer);
	}

	#endregion

	#region Code Generation

	private static int kRpcRpcShowAnnouncement = 405577443;

	static InGameAnnouncement()
	{
		// Maps the RPC id to its invoker so incoming RpcShowAnnouncement messages reach this
		// class.
		RegisterRpcDelegate(typeof(InGameAnnouncement), kRpcRpcShowAnnouncement, InvokeRpcRpcShowAnnouncement);
		NetworkCRC.RegisterBehaviour("InGameAnnouncement", 0);
	}

	protected static void InvokeRpcRpcShowAnnouncement(NetworkBehaviour obj, NetworkReader reader)
	{
		// Fields are read in the order CallRpcShowAnnouncement writes them: the message string,
		// then the meta type as an Int32.
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcShowAnnouncement called on server.");
			return;
		}
		((InGameAnnouncement)obj).RpcShowAnnouncement(reader.ReadString(), (UnitMetaType)reader.ReadInt32());
	}

	public void CallRpcShowAnnouncement(string message, UnitMetaType goodForMetaType)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcShowAnnouncement called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcShowAnnouncement);
		// The netId lets receivers locate this object before reading the message and meta type.
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(message);
		networkWriter.Write((int)goodForMetaType);
		SendRPCInternal(networkWriter, 0, "RpcShowAnnouncement");
	}

	#endregion

	/// <summary>
	/// Immutable message and color choice stored in the queue until the current banner ends.
	/// </summary>
	private class QueuedMessage
	{
		public readonly string Message;
		public readonly bool IsGoodForPlayer;

		public QueuedMessage(string message, bool isGood)
		{
			Message = message;
			IsGoodForPlayer = isGood;
		}
	}
}
