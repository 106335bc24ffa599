namespace Assets.Scripts.LevelDesign.Interfaces
{
	/// <summary>
	/// Receives a ushort index (0 to 65535) through Setup and reports it through Index.
	/// </summary>
	public interface IIndexedObject
	{
		void Setup(ushort index);

		ushort Index
		{
			get;
		}
	}
}
