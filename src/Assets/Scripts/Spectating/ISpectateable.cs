using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Spectating
{
    /// <summary>
    /// Something a dead player's view can follow.
    /// </summary>
    public interface ISpectateable
    {
        Transform Transform { get; }
        SpectatingType SpectatingType { get; }
    }
}
