/// <summary>
/// Channel index constants 0 to 6, named by delivery mode such as reliable sequenced or unreliable
/// fragmented.
/// </summary>
public static class NetworkChannels
{
	public const int RELIABLE_SEQUENCED = 0;

	public const int UNRELIABLE = 1;

	public const int STATE_UPDATE = 2;

	public const int UNRELIABLE_FRAGMENTED = 3;

	public const int ALL_COST_DELIVERY = 4;

	public const int RELIABLE_FRAGMENTED = 5;

	public const int RELIABLE_STATE_UPDATE = 6;
}
