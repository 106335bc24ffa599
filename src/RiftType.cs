/// <summary>
/// Ten rift kinds, numbered zero to nine in declaration order.
/// </summary>
public enum RiftType
{
    Small,
    Medium,
    Large,
    Line_1,
    Corner_1,
    Invisible,
    Test_Rift,
    Wall_Pillar,
    Wall,
    Pillar,
}
