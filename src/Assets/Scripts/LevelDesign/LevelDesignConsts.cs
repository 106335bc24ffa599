/*
 * Sizes, scale factors, offsets and tag strings for the level editor's blocks, zones, cells and
 * borders.
 */
namespace Assets.Scripts.LevelDesign
{
	public static class LevelDesignConsts
	{
		/// <summary>
		/// Equals 1 / BLOCK_SCALE_FACTOR (0.1), so scaling by one and then by the other gives back
		/// the original size.
		/// </summary>
		public const int EDITOR_SCALE_FACTOR = 10;

		public const int BLOCK_DEFAULT_GRID_SIZE = 20;

		public const float BLOCK_SCALE_FACTOR = 0.1f;

		/// <summary>
		/// A default block is 300 wide by 600 deep; a default zone below is 120 by 200.
		/// </summary>
		public const int BLOCK_DEFAULT_WIDTH = 300;

		public const int BLOCK_DEFAULT_DEPTH = 600;

		public const float CELL_DEFAULT_Y_SCALE = 10f;

		public const float ZONE_CELL_OUTLINE_SCALE_FACOTR = 40f;

		public const int ZONE_DEFAULT_WIDTH = 120;

		public const int ZONE_DEFAULT_DEPTH = 200;

		public const float BORDER_DEPTH_LENGTH_SCALE_FACTOR = 4f;

		public const float BORDER_WIDTH_LENGTH_SCALE_FACTOR = 2f;

		public const float BORDER_SCALE_FACTOR = 1.5f;

		public const float BORDER_POSITION_BUFFER = 0.1f;

		public const float BORDER_BOX_HEIGHT = 10f;

		public const string BORDER_DUMMY_TAG = "LevelEditor_Border";

		public const float CELL_COLLIDER_HEIGHT_CHECK_VALUE = 10f;

		public const float CELL_COLLIDER_OFFSET = 0.05f;

		public const float SCREEN_HEIGHT_OFFSET_FOR_MOUSE_POSITION = 36f;

		public const string CELL_DUMMY_TERRAIN_TAG = "LevelEditor_Terrain";

		public const string CELL_DUMMY_BUILDINGS_TAG = "LevelEditor_Buildings";
	}
}
