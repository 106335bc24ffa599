// Stand-in for TextMeshPro's text components, written from this project's callers: nothing is drawn; the
// values set are kept.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
