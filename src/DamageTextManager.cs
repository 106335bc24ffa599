/*
 * Shows floating damage numbers. Awake subscribes to the static DamageInflictedClient event, and
 * each positive amount emits a text particle at the damaged object. OnDestroy unsubscribes so the
 * static event keeps no handler from a destroyed component.
 */
using Assets.Scripts.Player;
using Assets.Scripts.UI.Text_Particles;
using UnityEngine;

[RequireComponent(typeof(TextParticleSystem))]
public class DamageTextManager : MonoBehaviour
{
    private TextParticleSystem _textParticleSystem;

    private void Awake()
    {
        _textParticleSystem = GetComponent<TextParticleSystem>();

        PlayerDamageAccumelator.DamageInflictedClient += PlayerControllerClientOnDamageInflictedToMonster;
    }

    private void PlayerControllerClientOnDamageInflictedToMonster(float damage, GameObject gameObject)
    {
        // Protect from flooding with "zero damage dealt" text
        if (damage <= 0)
        {
            return;
        }        
        
        // Damage is scaled by 100 and truncated. For example, 0.257 becomes 25 and is shown as
        // "25".
        var newDamage = (int) (damage * 100);
        _textParticleSystem.Emit(newDamage.ToString("N0"), gameObject.transform);
    }

    private void OnDestroy()
    {
        PlayerDamageAccumelator.DamageInflictedClient -= PlayerControllerClientOnDamageInflictedToMonster;
    }
}
