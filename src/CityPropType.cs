/// <summary>
/// Thirty-seven city prop kinds, numbered 0 to 36 by position; adding at the end keeps existing
/// numbers, while inserting shifts every later one.
/// </summary>
public enum CityPropType
{
	Bench,
	FireHydrant,
	Headlight,
	Jersey,
	JerseyBump,
	PostBox,
	StopSign,
	StreetLamp,
	StreetLamp2,
	StreetSign,
	Trashcan,
	TreeLarge,
	TreeMedium,
	TreeSmall,
	modern_ad,
	modern_column,
	modern_ATM,
	modern_bench,
	modern_jersy,
	modern_lamp,
	modern_soda,
	modern_trash,
	road_markings1,
	road_crossing,
	road_stop,
	sign1,
	sign2,
	sign3,
	sign4,
	sign5,
	sign6,
	sign7,
	sign8,
	sign9,
	lights_sign1,
	road_lights1,
	road_crossing_double
}
