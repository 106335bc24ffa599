/// <summary>
/// Sixteen boundary prop kinds: Barricade is 0, Skyscraper1 to 3 are 1 to 3, and Building1 to 12
/// are 4 to 15.
/// </summary>
public enum BoundsPropType
{
    Barricade,
    Skyscraper1,
    Skyscraper2,
    Skyscraper3,
    Building1,
    Building2,
    Building3,
    Building4,
    Building5,
    Building6,
    Building7,
    Building8,
    Building9,
    Building10,
    Building11,
    Building12
}
