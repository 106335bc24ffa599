/*
 * Plays the hit effect near the impact point, then deals the fixed damage amount to the unit that
 * was hit, if any.
 */
using UnityEngine;

public class SingleUnitBaseDamager : BaseDamager
{
    public override void Damage(Damageable unit, Vector3 position, int layerMask = -1)
    {
        if (_hitEffect != null)
        {
            Vector3 vect = position - transform.position;
            // The effect is set 3 units back from the hit, toward this object; a hit at (10,0,0)
            // from the origin places it at (7,0,0).
            _hitEffect.transform.position = position - vect.normalized * 3f;
            _hitEffect.Play(true);
            _hitEffect.transform.parent = null;
            Destroy(_hitEffect.gameObject, 2f);
        }

        if (unit == null)
        {
            return;
        }

        unit.Damage(_damageAmount);
    }
}
