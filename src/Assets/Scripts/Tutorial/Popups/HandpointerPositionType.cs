namespace Assets.Scripts.Tutorial.Popups
{
    /// <summary>
    /// The UI element the tutorial's hand pointer points at.
    /// </summary>
    public enum HandpointerPositionType
    {
        Joystick,
        MainAbilityButton,
        SecondaryAbilityButton,
        TertiaryAbilityButton,
        ArmorySelectButton,
        MetaArmoryButton,
        MetaLobbyButton,
        PopupConfirmButton,
        UpgradePopupConfirmButton
    }
}
