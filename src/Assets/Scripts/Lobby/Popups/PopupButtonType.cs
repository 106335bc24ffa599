namespace Assets.Scripts.Lobby.Popups
{
	/// <summary>
	/// Button sets for a popup: none, Confirm, or YesNo.
	/// </summary>
	public enum PopupButtonType
	{
		None,
		Confirm,
		YesNo
	}
}
