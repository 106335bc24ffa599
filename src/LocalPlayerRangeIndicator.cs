/*
 * Gives the local player's unit a range indicator for each registered ability that asks for one.
 * It loads the indicator prefab from Resources and binds it as a rectangle, cone or full circle
 * according to the ability's PhysicsCastData. Abilities not flagged for display, or with a range
 * of zero or less, get no indicator.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using Assets.Scripts.Types;
using UnityEngine;

public class LocalPlayerRangeIndicator : MonoBehaviour {
    private const string RangeIndicatorResourcePrefab = "FX/Temporary Range Indicator";

    private void Start() {
        var baseUnit = GetComponent<BaseUnit>();
        if (baseUnit == null) {
            Debug.LogError("LocalPlayerRangeIndicator: No baseunit on " + gameObject.name);
            Destroy(this);
            return;
        }

        // The handler receives each ability the unit registers.
        baseUnit.AbilityRegisteredHandler(AbilityRegisteredHandler);
    }

    private void AbilityRegisteredHandler(BaseAbility baseAbility, int i) {

        if (!baseAbility.ShouldTryToShowLocalPlayerRange) {
            return;
        }

        // The range is treated as a radius, so the indicator is scaled to the diameter; a range of
        // 5 gives a scale of 10.
        var range = AbilityUtil.GetAbilityRange(baseAbility, false);
        if (range <= 0) {
            return;
        }

        var rangeIndicatorPrefab = Resources.Load<RangeIndicator>(RangeIndicatorResourcePrefab);
        var rangeIndicator = Instantiate(rangeIndicatorPrefab);
        var rangeAbility = baseAbility.GetComponentInChildren<PhysicsCastData>();
        if (rangeAbility == null) {
            // 720 is not below 360, so this draws a full circle with no slice borders.
            rangeIndicator.BindToAbility(baseAbility, range * 2, transform, 720f, 0f);
        } else if (rangeAbility.Type == PhysicsCastType.Rectangle) {
            rangeIndicator.BindToAbilityRectangle(baseAbility, transform, range * 2, rangeAbility.BoxSize.x, rangeAbility.CastDistanceFromOrigin);
        } else {
            // The cone angle is doubled before binding; a ConeAngle of 30 draws a 60 degree slice,
            // and non-cone casts get 720, a full circle.
            var visualAngle = rangeAbility.Type == PhysicsCastType.Cone
                ? rangeAbility.ConeAngle
                : 360;
            var offset = rangeAbility.CastDistanceFromOrigin;
            rangeIndicator.BindToAbility(baseAbility, range * 2, transform, visualAngle * 2, offset);
        }
    }
}
