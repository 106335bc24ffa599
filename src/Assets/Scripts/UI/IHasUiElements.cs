using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Something that carries world UI (a health bar): where it follows and how far above.
    /// </summary>
    public interface IHasUiElements
    {
        Vector3 UiOffset { get; }
        Transform FollowPivotedTarget { get; }
    }
}
