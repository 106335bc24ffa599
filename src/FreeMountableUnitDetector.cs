/*
 * Trigger sphere under a BaseUnit that tracks one free, living mountable unit nearby and shows or
 * hides the enter button for units that are not bots. The collider starts disabled and is switched
 * on 0.1 seconds after Start. Each stay overlap with a qualifying mountable makes it the current
 * one. A current one that stops qualifying is cleared, and any exit clears the candidate whichever
 * collider left.
 */
using Assets.Scripts.Units;
using Assets.Scripts.Units.Network;
using Beebyte.Obfuscator;
using UnityEngine;

[NoNeedToSkip]
[RequireComponent(typeof(SphereCollider))]
public class FreeMountableUnitDetector : MonoBehaviour
{
    // managed privately
    private BaseUnit _baseUnit;
    private BaseNetworkedMountableUnit _currentMountableUnit;

    public BaseNetworkedMountableUnit CurrentMountableUnit { get { return _currentMountableUnit; } }

    private void Awake()
    {
        _baseUnit = GetComponentInParent<BaseUnit>();

        if (_baseUnit == null)
        {
            Debug.LogError("FreeMountableUnitDetector is expected to be nested under a BaseUnit", gameObject);
            Destroy(this);
            return;
        }

        GetComponent<Collider>().enabled = false;
    }

    private void Start()
    {
        Invoke("EnableCollider", 0.1f);
    }

    private void EnableCollider()
    {
        GetComponent<Collider>().enabled = true;
    }

    // Unity method
    private void OnTriggerStay(Collider other)
    {
        var mountableUnit = FindMountableUnit(other);
        // A non-qualifying overlap clears the candidate only when it is the current one; other
        // overlaps are ignored.
        if (mountableUnit == null || !mountableUnit.Damageable.IsAlive || !mountableUnit.IsFree)
        {
            if (mountableUnit == null || mountableUnit != _currentMountableUnit)
            {
                return;
            }

            _currentMountableUnit = null;

            if (MonoSingleton<MountableUnitButton>.instance && !_baseUnit.IsBotPlayer)
            {
                MonoSingleton<MountableUnitButton>.instance.Hide();
            }

            return;
        }

        // When several mountables overlap, the last one to report a qualifying stay becomes
        // current, and Show is called again on every such callback.
        _currentMountableUnit = mountableUnit;

        if (MonoSingleton<MountableUnitButton>.instance && !_baseUnit.IsBotPlayer)
        {
            MonoSingleton<MountableUnitButton>.instance.Show(_currentMountableUnit.Type, MountableUnitButtonType.Enter);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Any exiting collider clears the candidate, even one that does not belong to it; the next
        // qualifying stay picks it up again.
        _currentMountableUnit = null;

        if (MonoSingleton<MountableUnitButton>.instance && !_baseUnit.IsBotPlayer)
        {
            MonoSingleton<MountableUnitButton>.instance.Hide();
        }
    }

    // Helper method
    private BaseNetworkedMountableUnit FindMountableUnit(Collider other)
    {
        // Searches upward from the hit collider, so colliders on child objects of a mountable also
        // count.
        return other.transform.GetComponentInParent<BaseNetworkedMountableUnit>();
    }
}
