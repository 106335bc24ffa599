using System.Linq;

namespace Assets.Scripts.Utils.Helpers
{
    /// <summary>
    /// Text in a right-to-left script (Hebrew, Arabic) reversed, for text renderers that lay text out left to right.
    /// </summary>
    public static class RTLHelper
    {
        public static string ReverseIfRTL(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.Any(IsRightToLeft))
            {
                return text;
            }
            return new string(text.Reverse().ToArray());
        }

        private static bool IsRightToLeft(char c)
        {
            return c >= '\u0590' && c <= '\u08FF' || c >= '\uFB1D' && c <= '\uFDFF' || c >= '\uFE70' && c <= '\uFEFF';
        }
    }
}
