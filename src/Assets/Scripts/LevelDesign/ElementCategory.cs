namespace Assets.Scripts.LevelDesign
{
	/// <summary>
	/// Seven level-design element categories, numbered zero to six in order.
	/// </summary>
	public enum ElementCategory
	{
		Buildings,
		Terrains,
		Misc,
		Props,
		Bounds,
		Rifts,
		Tutorial
	}
}
