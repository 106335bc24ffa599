using System;
using UnityEngine;

namespace Assets.Scripts.Social
{
    /// <summary>
    /// Shares a message from the player; it goes out as a mail the player addresses and sends.
    /// </summary>
    public static class ShareGameManager
    {
        public static void ShareMessage(string title, string text)
        {
            Application.OpenURL(string.Format("mailto:?subject={0}&body={1}", Uri.EscapeDataString(title), Uri.EscapeDataString(text)));
        }
    }
}
