namespace Assets.Scripts.UI.MetaTopBar
{
  /// <summary>
  /// What asked for a screen navigation that carries data.
  /// </summary>
  public enum NavigationTrigger
  {
    PromoPopup,
    CurrencyButton,
    OpenArmyChestButton
  }
}
