/*
 * Draws a screen-edge pointer toward one monster. BindToMonster stores the monster, picks the
 * bruiser sprite for Bruiser and DummyMonster types and the crawler sprite for all others, and
 * enables the component. Each frame, the icon and arrow are hidden while the monster is burrowed
 * or within the camera manager's range. When the monster's screen point lies outside the rectangle
 * inset by _offset, the indicator is clamped into that rectangle, and the arrow is turned along
 * the line from the local player's unit to the clamped point.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.UI;

public class MonsterIndicator : MonoBehaviour
{
    [Tooltip("The transform of the arrow pointing towards the monster")]
    [SerializeField]
    private Transform _arrowTransform;
    [SerializeField]
    [Tooltip("The gameobject of the monster icon, used for visibility")]
    private GameObject _iconGO;
    [Tooltip("The gameobject of the monster icon, used for visibility")]
    [SerializeField]
    private Sprite _bruiserImage;
    [Tooltip("The gameobject of the monster icon, used for visibility")]
    [SerializeField]
    private Sprite _crawlerImage;
    [SerializeField]
    [Tooltip("The gameobject of the monster icon, used for visibility")]
    private Image _iconImage;
    private Transform _monsterTransform;
    public Transform MonsterTransform { get { return _monsterTransform; } }

    private BaseMonster _monster;
    [Tooltip("Desired offset of the indicator from the edge of the screen")]
    [SerializeField]
    private float _offset = 15f;

    public void BindToMonster(BaseMonster monster)
    {
        _monster = monster;
        _monsterTransform = monster.transform;
        enabled = true;

        if(monster.Type == UnitType.Bruiser || monster.Type == UnitType.DummyMonster)
        {
            _iconImage.sprite = _bruiserImage;
        }
        else
        {
            _iconImage.sprite = _crawlerImage;
        }
    }

    private void Update()
    {
        if (_monsterTransform == null || _monster == null)
        {
            // Losing the monster or its transform disables the component until BindToMonster
            // enables it again.
            enabled = false;
            return;
        }

        if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
        {
            // Without a local unit, the indicator stays frozen in its last state.
            return;
        }

        var screenPosition = Camera.main.WorldToScreenPoint(_monsterTransform.position);

        if (_monster.IsBurrowed)
        {
            SetVisible(false);
            return;
        }

        // Example: with _offset 15 on a screen 1920 wide, x must lie between 15 and 1905 to count
        // as on screen.
        var isOnScreen = screenPosition.x >= _offset &&
                         screenPosition.x <= Screen.width - _offset &&
                         screenPosition.y >= _offset &&
                         screenPosition.y <= Screen.height - _offset;

        var isInRange = CameraManager.instance.IsMonsterInRange(_monster);
        // Visibility is set before the on-screen check, so a monster that is on screen but out of
        // range keeps the indicator shown at its last position.
        SetVisible(!isInRange);

        if (isOnScreen)
        {
            return;
        }

        screenPosition.x = Mathf.Clamp(screenPosition.x, _offset, Screen.width - _offset);
        screenPosition.y = Mathf.Clamp(screenPosition.y, _offset, Screen.height - _offset);

        transform.position = screenPosition;

        if (PlayerControllerClient.Me && PlayerControllerClient.Me.Unit)
        {
            var direction = screenPosition - Camera.main.WorldToScreenPoint(PlayerControllerClient.Me.Unit.VisualTransform.position);
            // The arrow's up axis is pointed along the screen-space line from the player's visual
            // transform to the clamped position.
            _arrowTransform.up = direction.normalized;
        }
    }

    private void SetVisible(bool show)
    {
        // The arrow and icon are always toggled together, so the icon's active state stands for
        // both.
        if (show == _iconGO.activeSelf)
        {
            return;
        }

        _arrowTransform.gameObject.SetActive(show);
        _iconGO.SetActive(show);
    }
}
