namespace Assets.Scripts.Abilities
{
	/// <summary>
	/// Exposes a read-only Bezier controller for a ray.
	/// </summary>
	public interface IRayBezierController
	{
		BezierController RayBezierController
		{
			get;
		}
	}
}
