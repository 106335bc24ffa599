using System;
using Assets.Scripts.Abilities;
using UnityEngine.Networking;

/// <summary>
/// One way a unit earns score, on the server. Each handler on a unit listens to one kind of deed
/// and reports the score it is worth, and the ability that earned it when there is one.
/// </summary>
public abstract class BaseScoreHandler : NetworkBehaviour
{
    public event Action<float> ScoreIncreased;
    public event Action<BaseAbility, float> AbilityScoreIncreased;

    protected BaseUnit Unit { get; private set; }

    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit = GetComponent<BaseUnit>();
    }

    protected void IncreaseScore(float amount, BaseAbility ability)
    {
        if (ScoreIncreased != null)
        {
            ScoreIncreased(amount);
        }

        if (ability != null && AbilityScoreIncreased != null)
        {
            AbilityScoreIncreased(ability, amount);
        }
    }
}
