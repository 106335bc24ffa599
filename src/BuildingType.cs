/// <summary>
/// Lists sixteen building kinds, whose implicit values run from 0 to 15 in declaration order.
/// </summary>
public enum BuildingType
{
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
    Building12,
    LauncherStatue,
    TerminalMall,
    TradeCenter,
    ResearchCenter
}
