/// <summary>
/// Cell layouts, with Zone valued 0 and Single 2; no member is 1.
/// </summary>
public enum CellLayout
{
    Zone,
    Single = 2
}
