/*
 * Binds the generic dynamic scroll list to friend rows.
 */
using MideRel.UI.DynamicScrollList;

namespace Assets.Scripts.UI.Social
{
    public class FriendsDynamicScrollList : BaseDynamicScrollList<FriendRowElement>
    {
    }
}
