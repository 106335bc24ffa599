/*
 * A store-specific type that adds no members to BaseConfirmButton.
 */
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Store
{
    public class StoreConfirmButton : BaseConfirmButton { }
}
