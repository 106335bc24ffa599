/// <summary>
/// Thirteen material property keys, numbered zero to twelve by position.
/// </summary>
public enum MaterialProperty
{
	AdditiveMagnitude,
	AdditiveColor,
	RefractionMagnitude,
	Opacity,
	Color,
	FresnelStrength,
	UVOffsetOpacity,
	OutlineWidth,
	OutlineColor,
	FresnelColor,
	TintColor,
	MaskXScale,
	AdditiveUvColor
}
