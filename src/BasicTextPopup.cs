/*
 * Popup whose Name is taken from each request it shows; until the first show, Name is null.
 */
using Assets.Scripts.Lobby.Popups.Requests;

public class BasicTextPopup : Assets.Scripts.Lobby.Popups.BasePopup<BasicTextPopupRequest>
{
    private string _name;

    public override string Name { get { return _name; } }

    protected override void ShowInternal(BasicTextPopupRequest request)
    {
        _name = request.Name;
    }

    protected override void HideInternal()
    {
    }
}
