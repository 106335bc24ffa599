namespace Assets.Scripts.Interfaces
{
	/// <summary>
	/// Exposes a resource's kind as a read-only value of type TType.
	/// </summary>
	public interface IResource<TType>
	{
		TType Type
		{
			get;
		}
	}
}
