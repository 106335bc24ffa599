/*
 * Holds a shield amount capped by a maximum and absorbs damage before life is touched. Its
 * material's tint alpha fades from 0 when empty to 0.5 when full.
 */
using UnityEngine;

public class Shield : MonoBehaviour
{
    private float _maxShield;
    private bool _isInit;
    private Material _shieldMaterial;
    private Color _shieldColor;
    
    public float Amount { get; private set; }

    public void SetShield(GameObject shieldPrefab, float maxShield)
    {
        if (_isInit)
            return;

        _maxShield = maxShield;
    }

    public void AddShield(float amount)
    {
        Amount = Mathf.Clamp(Amount + amount, 0, _maxShield);
        UpdateShieldMaterial();
    }

    /// <summary>
    /// Returns the damage the shield could not absorb. For example, 25 against 10 empties it and
    /// returns 15, while 4 leaves 6 and returns 0.
    /// </summary>
    public float Damage(float damageAmount)
    {
        if (Amount < damageAmount)
        {
            float remaining = damageAmount - Amount;
            Amount = 0;
            UpdateShieldMaterial();

            return remaining;
        }

        Amount -= damageAmount;
        UpdateShieldMaterial();

        return 0;
    }

    private void UpdateShieldMaterial()
    {
        _shieldColor.a = Mathf.Lerp(0, 0.5f, Amount / _maxShield);
        _shieldMaterial.SetColor("_TintColor", _shieldColor);
    }
}
