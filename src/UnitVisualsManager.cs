/*
 * Holds inspector-tuned colors, materials and targeted-outline settings for units, and applies
 * affiliation styling to individual units. SetUnitAffiliation picks one color depending on whether
 * the unit is the local player's, a squad mate's, a monster or another army unit. That color goes
 * to the name label, light and dark shades go to army health bars, and army-type models get the
 * local or remote material. SetAllUnitRelativeXRayColor reapplies this styling to every BaseUnit
 * in the scene, while the outline and blob-shadow settings are only exposed through read-only
 * properties for other code to read.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UnitVisualsManager : MonoSingleton<UnitVisualsManager>
{
	#region Affiliation Colors
	[Space]
	[Header("Unit Affiliation Colors")]
	[Header("Monster Players")]
	[Tooltip("The color swatch for monster players")]
	[SerializeField] private Color _monsterColorLight = Color.red;

	[Tooltip("The fresnel color to apply to monsters when playing spawn animation")]
	[SerializeField] private Color _monstetSpawnFresnelColor = new Color(0.55f, 0.99f, 1f, 1f);
	public Color MonsterSpawnFresnelColor { get { return _monstetSpawnFresnelColor; } }

	[Header("Local Player")]
	[Tooltip("The lighter color swatch for local player UI")]
	[SerializeField] private Color _localPlayerColorLight = Color.green;
	[Tooltip("The darker color swatch for local player UI")]
	[SerializeField] private Color _localPlayerColorDark = Color.green;

	[Header("Remote Players")]
	[Tooltip("The lighter color swatch for remote squad mate player UI")]
	[SerializeField] private Color _squadColor = Color.blue;
	[Tooltip("The lighter color swatch for remote player UI")]
	[SerializeField] private Color _armyColorLight = Color.blue;
	[Tooltip("The darker color swatch for local player UI")]
	[SerializeField] private Color _armyColorDark = Color.blue;
	#endregion

	[Tooltip("The unit material for local player army units")]
	[SerializeField] private Material _localPlayerMaterial;
	[Tooltip("The unit material for remote player army units")]
	[SerializeField] private Material _remotePlayerMaterial;

	[Space]
	[Header("Targeted Unit Display Parameters")]
	[Tooltip("The width of the outline for the targeted effect")]
	[SerializeField] private float _targetedOutlineWidth = 1f;
	public float TargetedOutlineWidth { get { return _targetedOutlineWidth; } }

	[Tooltip("The color of the outline for the targeted effect")]
	[SerializeField] private Color _targetedOutlineColor = Color.white;
	public Color TargetedOutlineColor { get { return _targetedOutlineColor; } }

	[Tooltip("The duration of the tween showing the outline for the targeted effect")]
	[SerializeField] private float _targetedOutlineTweenDuration;
	public float TargetedOutlineTweenDuration { get { return _targetedOutlineTweenDuration; } }

	[Tooltip("The ease of the tween showing the outline for the targeted effect")]
	[SerializeField] private TweenEases.EaseType _targetedOutlineTweenEase = TweenEases.EaseType.linear;
	public TweenEases.EaseType TargetedOutlineTweenEase { get { return _targetedOutlineTweenEase; } }

	[Tooltip("The Y offset to apply to blob shadows on unit models")]
	[SerializeField] private float _blobShadowYOffset = 0.3f;
	public float BlobShadowYOffset { get { return _blobShadowYOffset; } }

    /// <summary>
    /// Sets the unit affiliation for a given unit, which determines colors, such as name label and health bar colors of the unit.
    /// </summary>
    /// <param name="unit">The unit to set the affiliation for</param>
	public void SetUnitAffiliation(BaseUnit unit)
	{
		// Nothing is changed while there is no local player controller, so units handled then keep
		// their previous styling until this runs again.
		if (PlayerControllerClient.Me == null) return;

		Color color;

		// An owned unit of a non-army type, such as a monster, still gets the local label color,
		// but the army checks below skip its health bar and material.
		if (unit.IsMine)
		{
			color = _localPlayerColorLight;
			TrySetArmyHealthBarColors(unit, _localPlayerColorLight, _localPlayerColorDark);

			// Unity's object truthiness treats destroyed models or material controllers as
			// missing, so the material is only set when both exist.
			if (unit.BaseUnitModel && unit.BaseUnitModel.MaterialController && unit.Type.IsArmyUnitType())
			{
				unit.BaseUnitModel.MaterialController.SetMaterial(_localPlayerMaterial);
			}
		}
		else
		{
			// The squad-mate check comes before the monster check, so a squad-mate monster gets
			// the squad color rather than the monster color.
			var isSquadMate = unit.FriendStatusToLocalPlayer == InSessionFriendType.SquadMate;

			if (isSquadMate)
			{
				color = _squadColor;
			}
			else
			{
				color = unit.IsMonster ? _monsterColorLight : _armyColorLight;
			}

			// Remote health bars always use _armyColorDark as the darker shade, whatever light
			// color was chosen.
			TrySetArmyHealthBarColors(unit, color, _armyColorDark);

			if (unit.BaseUnitModel && unit.BaseUnitModel.MaterialController && unit.Type.IsArmyUnitType())
			{
				unit.BaseUnitModel.MaterialController.SetMaterial(_remotePlayerMaterial);
			}
		}

		// The label gets the same color chosen above, even for units whose health bar and material
		// were skipped.
		if (unit.NameLabel != null)
		{
			unit.NameLabel.SetColor(color);
		}
	}

	void TrySetArmyHealthBarColors(BaseUnit unit, Color lightColor, Color darkColor)
	{
		// Non-army units, and army units whose canvas or health bar is missing, leave here without
		// changes.
		if (!unit.IsArmy || unit.UnitCanvas == null || unit.UnitCanvas.HealthBar == null)
		{
			return;
		}
		unit.UnitCanvas.HealthBar.SetColors(lightColor, darkColor);
	}

	/// <summary>
	/// Finds units by scene search rather than through UnitManager's registries, so it also
	/// restyles unregistered units, and its cost grows with the number of objects in the scene.
	/// </summary>
	public void SetAllUnitRelativeXRayColor()
	{
		var units = FindObjectsOfType<BaseUnit>();

		foreach (var unit in units)
		{
			SetUnitAffiliation(unit);
		}
	}

	/// <summary>
	/// The singleton's init and destroy hooks are intentionally empty; all configuration comes from
	/// serialized fields.
	/// </summary>
	protected override void InternalInit() { }

	protected override void InternalOnDestroy() { }
}
