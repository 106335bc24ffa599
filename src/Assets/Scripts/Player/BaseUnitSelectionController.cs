using Assets.Scripts.Player.Controller;
using UnityEngine.Networking;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// What the server and client sides of a player's unit selection share: the player's
    /// controller beside them, and whether the player picks a monster this round.
    /// </summary>
    public abstract class BaseUnitSelectionController : NetworkBehaviour
    {
        private BasePlayerController _playerController;

        public BasePlayerController PlayerController
        {
            get
            {
                if (_playerController == null)
                {
                    _playerController = GetComponent<BasePlayerController>();
                }
                return _playerController;
            }
        }

        public bool IsSelectingMonster { get; set; }
    }
}
