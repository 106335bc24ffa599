using UnityEngine;

public class WallsController : MonoSingleton<WallsController>
{
	private Bounds _wallsBounds;

	[SerializeField]
	private float _wallsHeight = 15f;

	[SerializeField]
	private float _wallsXPadding = 15f;

	public Bounds WallsBounds
	{
		get { return _wallsBounds; }
		// Padding is added on X only, on both sides. For example, a width of 100 with the default
		// padding of 15 becomes 130.
		set
		{
			// pad the bounds to get a little more room on the left and right
			_wallsBounds = new Bounds(value.center, value.size + new Vector3(_wallsXPadding * 2, 0, 0));
			SetWallsDimensions();
		}
	}

	protected override void InternalInit()
	{
	}

	protected override void InternalOnDestroy()
	{
	}

	private void SetWallsDimensions()
	{
		transform.position = WallsBounds.center;
		// The object is scaled as a unit box: width and depth come from the padded bounds, and
		// height is the fixed wall height.
		transform.localScale = new Vector3(WallsBounds.size.x, _wallsHeight, WallsBounds.size.z);
	}
}
