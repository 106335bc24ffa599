/*
 * Shakes the camera when this object's Damageable, if one is found at Awake, reports its death.
 */
using Assets.Scripts.Data;

public class Barricade : UnityEngine.MonoBehaviour
{
    private void Awake()
    {
        Damageable damageable = GetComponent<Damageable>();

        if (damageable != null)
        {
            damageable.Died += OnDied;
        }
    }

    private void OnDied(Damageable damageable)
    {
        CameraShakeData.TryShake(gameObject, null);
    }
}
