/*
 * On the server, adds _tickScoreIncrease score every _tickScoreTime seconds until the unit's
 * Damageable raises Died, which stops every coroutine on this component.
 */
using Assets.Scripts.Networking.Meta.Objects;
using System.Collections;
using UnityEngine;

public class TimeAliveScoreHandler : BaseScoreHandler
{
    [SerializeField] float _tickScoreTime = 1f;
    [SerializeField] uint _tickScoreIncrease = 1;

    // Methods
    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(IncreaseScore());

        GetComponent<BaseUnit>().Damageable.Died += (Damageable damageable) =>
        {
            StopAllCoroutines();
        };
    }

    IEnumerator IncreaseScore()
    {
        yield return new WaitForSeconds(_tickScoreTime);

        IncreaseScore(_tickScoreIncrease, null);
        // Each tick nests a new coroutine instead of looping, and StopAllCoroutines ends the whole
        // chain.
        yield return IncreaseScore();
    }
}
