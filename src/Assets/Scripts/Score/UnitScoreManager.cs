/*
 * Gathers a unit's score on the server. Once the unit's BaseUnit reports a player controller, it
 * subscribes to every BaseScoreHandler on the same GameObject. Plain score is added to RoundScore
 * and raised again through ScoreIncreased, while ability score is only passed on through
 * AbilityScoreIncreased. On a client that is not also the server, the handlers and this component
 * destroy themselves.
 */
using Assets.Scripts.Player.Controller;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Score
{
    public class UnitScoreManager : NetworkBehaviour
    {
        // Properties
        public float RoundScore { get; private set; }

        public PlayerControllerServer PlayerController
        {
            get { return _playerController; }
        }

        // Fields
        private PlayerControllerServer _playerController;
        public event Action<PlayerControllerServer, UnitScoreManager, float> ScoreIncreased;
        public event Action<PlayerControllerServer, Abilities.BaseAbility, float> AbilityScoreIncreased;

        // Methods
        private void OnDestroy()
        {
            ScoreIncreased = null;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Handlers are wired only after a controller is assigned, because score needs a player
            // to credit.
            GetComponent<BaseUnit>().PlayerControllerAssigned += OnPlayerControllerAssigned;
        }

        private void OnPlayerControllerAssigned(BasePlayerController playerController)
        {
            _playerController = playerController.ServerController;
            var scoreHandlers = GetComponents<BaseScoreHandler>();

            foreach (var scoreHandler in scoreHandlers)
            {
                scoreHandler.ScoreIncreased += IncrementUnitScoreServer;
                scoreHandler.AbilityScoreIncreased += OnAbilityScoreIncreased;
            }
        }

        private void OnAbilityScoreIncreased(Abilities.BaseAbility baseAbility, float scoreAmount)
        {
            // Ability score that arrives before a controller is assigned is dropped, not queued.
            if (_playerController == null)
            {
                return;
            }

            // Unlike IncrementUnitScoreServer, this path does not add to RoundScore.
            AbilityScoreIncreased.SafeInvoke(_playerController, baseAbility, scoreAmount);
        }

        [Server]
        void IncrementUnitScoreServer(float scoreAmount)
        {
            if (_playerController == null)
            {
                return;
            }

            RoundScore += scoreAmount;
            ScoreIncreased.SafeInvoke(_playerController, this, scoreAmount);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // A host is both server and client, so isServer keeps its components there; only pure
            // clients strip the scoring components.
            if (!isServer)
            {
                var scoreHandlers = GetComponents<BaseScoreHandler>();

                foreach (var scoreHandler in scoreHandlers)
                {
                    Destroy(scoreHandler);
                }
                Destroy(this);
            }
        }
    }
}
