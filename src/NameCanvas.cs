/*
 * Name label for a unit. Setup measures the name's preferred width using the label's own text
 * settings, sets the text and its vertical position, and returns the width. The other methods set
 * the text colour, toggle the second-player-needed icon, and show or hide the container.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;


[NoNeedToSkip]
public class NameCanvas : MonoBehaviour
{
    [SerializeField]
    private Text _text;
    [SerializeField]
    private Image _secondPlayerNeededImage;

    [SerializeField]
    private GameObject _container;

    private Vector3 _originalLocalPosition;
    private const float ARTILLERY_NAME_OFFSET = 140f;

    private void Awake()
    {
        _originalLocalPosition = _text.transform.localPosition;
    }

    public float Setup(string name, bool isOwnArtillery, float offset = 0)
    {
        var generator = new TextGenerator();
        var settings = _text.GetGenerationSettings(_text.rectTransform.rect.size);
        var width = generator.GetPreferredWidth(name, settings);

        _text.text = name;
        // Resetting to the position saved in Awake keeps an earlier Setup call from carrying over.
        _text.transform.localPosition = _originalLocalPosition;

        // An offset of 0 keeps the original y; any other value replaces it.
        if (offset != 0)
        {
            _text.transform.localPosition = new Vector3(_originalLocalPosition.x, offset, _originalLocalPosition.z);
        }

        // Own artillery always uses a y of 140, overriding any offset.
        if (isOwnArtillery)
        {
            _text.transform.localPosition = new Vector3(_text.transform.localPosition.x, ARTILLERY_NAME_OFFSET, _text.transform.localPosition.z);
        }

        return width;
    }

    public void SetColor(Color color)
    {
        _text.color = color;
    }

    public void SetSecondPlayerRequiredIconVisibility(bool visible)
    {
        _secondPlayerNeededImage.gameObject.SetActive(visible);
    }

    public void SetVisibility(bool show)
    {
        if (_container == null)
        {
            // With no container, only this component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }

        _container.SetActive(show);
    }
}
