/// <summary>
/// Build indexes compared with a loaded scene's buildIndex, the same numbers as Scenes gives.
/// </summary>
public enum SceneIndex
{
	Gameplay = 2
}
