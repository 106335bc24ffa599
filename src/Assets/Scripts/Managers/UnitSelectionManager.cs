/*
 * Fixed lists of the unit types offered for selection by army and monster players, with Soldier
 * and Bruiser as each side's default, both of which appear in their side's list.
 */
using Assets.Scripts.Units;

namespace Assets.Scripts.Managers
{
	public static class UnitSelectionManager
	{
		public static readonly UnitType[] SelectableArmyUnitTypes =
			{
				UnitType.Soldier,
				UnitType.Helicopter,
				UnitType.JetFighter,
				UnitType.Mech,
				UnitType.Engineer,
				UnitType.Medic,
				UnitType.Artillery,
				UnitType.RpgSoldier
			};

		public static readonly UnitType[] SelectableMonsterUnitTypes =
			{
				UnitType.Bruiser,
				UnitType.Crawler,
			};

		public static readonly UnitType DefaultArmyUnitType = UnitType.Soldier;
		public static readonly UnitType DefaultMonsterUnitType = UnitType.Bruiser;
	}
}
