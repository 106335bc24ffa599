/// <summary>
/// Random numbers that server and client draw alike: both seed it with the same input frame, so a
/// shot's scatter comes out the same on each side. A xorshift generator, independent of the
/// engine's Random.
/// </summary>
public class DeterminsticNetworkRandom
{
    private uint _state = 1;

    /// <summary>
    /// A zero seed would keep xorshift at zero forever, so it is mixed with a fixed odd constant.
    /// </summary>
    public void SetSeed(uint seed)
    {
        _state = seed ^ 0x9E3779B9u;
        if (_state == 0)
        {
            _state = 1;
        }
    }

    /// <summary>
    /// A value from min (inclusive) to max (exclusive).
    /// </summary>
    public float Range(float min, float max)
    {
        _state ^= _state << 13;
        _state ^= _state >> 17;
        _state ^= _state << 5;
        return min + (max - min) * (_state / 4294967296f);
    }
}
