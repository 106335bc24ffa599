using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Grants score for every defense point destroyed during the game.
/// </summary>
public class DefensePointDestroyedScoreHandler : BaseScoreHandler
{
    /// <summary>
    /// The amount of score to give for destroying a defense point.
    /// </summary>
    [Range(1, 1000)]
    [SerializeField]
    private uint _defensePointScoreValue = 300;

    /// <summary>
    /// When this score handler has been instantiated on the server we bind to the destroyed
    /// event of defense points.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        // The event is static, so every handler scores for every defense point destroyed, no
        // matter who destroyed it.
        DefensePoint.ServerDestroyed += DefensePointOnServerDestroyed;
    }

    private void OnDestroy()
    {
        // Unsubscribing is required, or the static event keeps destroyed handlers and keeps
        // calling them.
        DefensePoint.ServerDestroyed -= DefensePointOnServerDestroyed;
    }

    /// <summary>
    /// When a defense point is destroyed we give the score that should be received for
    /// destroying a defense point.
    /// </summary>
    private void DefensePointOnServerDestroyed()
    {
        // No ability is credited, because this score is not tied to any action by the unit.
        IncreaseScore(_defensePointScoreValue, null);
    }

    #region UNET Version

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool dirty = false;
        bool baseDirty = base.OnSerialize(writer, forceAll);

        return dirty | baseDirty;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
