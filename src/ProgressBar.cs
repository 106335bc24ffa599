/*
 * Drives a UI bar from a value. Setting Value maps it into the fill range, sets the mask image's
 * fill amount, and slides the optional tip along the background. Awake works out the tip's left
 * and right limits from the background and tip widths, and the tip is clamped to those limits.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    private Image _fillImage;
    [SerializeField]
    private Image _maskImage;
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private RectTransform _barFillTip;
    [SerializeField]
    private RectTransform _barBg;
    [SerializeField]
    private Vector2 _fillValueRange = Vector2.up;

    private float _value = 1;
    private float _tipLeftBorder;
    private float _tipRightBorder;

    private float[] _progressBarBorders;

    void Awake()
    {
        float tipWidth = 0;
        if (_barFillTip)
        {
            Rect tipRect = _barFillTip.rect;
            tipWidth = tipRect.width;
        }

        // Example: a 200-wide background, a 20-wide tip with pivot 0.5, and range (0,1) give a
        // left limit of -100 and a right limit of 90. The pivot adjustment below raises the right
        // limit to 100.
        _tipLeftBorder = -_barBg.rect.width/2 + _fillValueRange.x*(_barBg.rect.width - tipWidth);
        _tipRightBorder = _barBg.rect.width/2 - tipWidth/2 - (1 - _fillValueRange.y)*(_barBg.rect.width - tipWidth);

        if (_barFillTip)
        {
            _tipRightBorder += tipWidth*_barFillTip.pivot.x;
        }
    }

    public float Value
    {
        get { return _value; }
        set
        {
            _value = value;
            SetProgressBar(value);
        }
    }

    public float[] ProgressBarBorders
    {
        get { return _progressBarBorders ?? (_progressBarBorders = new[] { _tipLeftBorder, _tipRightBorder }); }
    }

    public RectTransform BarBg
    {
        get { return _barBg; }
    }

    public Image FillImage
    {
        get { return _fillImage; }
    }

    public Image BackgroundImage
    {
        get { return _backgroundImage;  }
    }

    private void SetProgressBar(float value)
    {
        // Maps a 0..1 value linearly onto the range. For example, range (0.2,0.8) and value 0.25
        // give 0.35. Out-of-range results are clamped later by SetFill and SetTip, not here.
        float ratio = _fillValueRange.x + value*(_fillValueRange.y - _fillValueRange.x);
        SetFill(ratio);
        SetTip(ratio);
    }

    private void SetFill(float ratio)
    {
        if (!_maskImage)
            return;

        _maskImage.fillAmount = Mathf.Clamp(ratio, _fillValueRange.x, _fillValueRange.y);
    }

    private void SetTip(float ratio)
    {
        if (!_barFillTip)
            return;

        float x;
        Rect tipRect = _barBg.rect;
        x = -tipRect.width/2 + _barBg.rect.width*ratio;
        _barFillTip.anchoredPosition = new Vector2(Mathf.Clamp(x, _tipLeftBorder, _tipRightBorder), _barFillTip.anchoredPosition.y);
    }

    public void SetVisible( bool show )
    {
        gameObject.SetActive( show );
        if (_barFillTip != null)
            _barFillTip.gameObject.SetActive(show);
    }
}
