/// <summary>
/// Build indexes of the scenes the preloader loads, the same numbers as Scenes gives. The debug
/// panel's scene follows the six scenes Scenes lists.
/// </summary>
public enum SceneIndexEnum
{
	PreloaderScene = 0,
	MetaScene = 1,
	GameScene = 2,
	SRDebugger = 6
}
