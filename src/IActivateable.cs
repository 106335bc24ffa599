/// <summary>
/// Tries an activation and returns whether it took place.
/// </summary>
public interface IActivateable
{
    bool TryActivate();
}
