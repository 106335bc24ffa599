/*
 * Fills an arena panel for an arena number with its upper-cased display name, a "Class N" label
 * and the rank sprite, looked up through the display-name and sprite managers.
 */
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class ArenaDisplay : MonoBehaviour
    {
        [SerializeField]
        private Text _arenaText;

        [SerializeField]
        private Text _classText;

        [SerializeField]
        private Image _arenaImage;

        public void SetArena(int arena)
        {
            _arenaText.text = DisplayNameManager.instance.GetArenaName(arena).ToUpper();
            _classText.text = string.Format("Class {0}", arena);
            _arenaImage.sprite = SpriteManager.instance.GetRankImage(arena);
        }
    }
}
