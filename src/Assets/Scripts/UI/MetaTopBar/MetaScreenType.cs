namespace Assets.Scripts.UI.MetaTopBar
{
  /// <summary>
  /// The lobby's screens that the top bar switches between.
  /// </summary>
  public enum MetaScreenType
  {
    Lobby,
    Armory,
    Monstery,
    Store,
    StoreScreen,
    LeaderBoard
  }
}
