/// <summary>
/// Four terrain kinds, Sidewalk through Slow, numbered zero to three.
/// </summary>
public enum TerrainType
{
	Sidewalk,
	Park,
	Rift,
	Slow
}
