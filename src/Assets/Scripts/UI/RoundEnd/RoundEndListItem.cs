/*
 * A round-end results row: a concrete subclass places it in a list, and SetScoreData fills it from
 * one player's score data. SetScoreData sets the background colour for the local or remote player,
 * the portrait and the nickname, hides all stars and the score text, stores the star count and
 * score, and marks the row as set. ShowStarWithIndex and PlayScoreRuningText then reveal those
 * stored values, usually one step at a time. Both do nothing until the row is set, and again after
 * Clear.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.RoundEnd
{
    public abstract class RoundEndListItem : MonoBehaviour
    {
        [Tooltip("Unit portrait image component"), SerializeField] protected Image _portraitTargetImage;
        [Tooltip("Stars game objects"), SerializeField] protected Image[] _starsImages;

        [Tooltip("Text holding player nickname"), SerializeField] protected Text _unitNicknameText;

        [Tooltip("Background color indicates local player"), SerializeField] protected Color _localPlayerBackgroundColor;
        [Tooltip("Background color indicates not-local player"), SerializeField] protected Color _notLocalPlayerColor;
        [Tooltip("Background gradient image component"), SerializeField] protected Image _backgroundGradientImage;

        [Tooltip("Amount of score points user gained during round"), SerializeField] protected Text _gainedScoreText;

        /// <summary>
        /// Upper bound on which star indices ShowStarWithIndex will reveal; it is taken from
        /// starPointsAmount, not from the score data.
        /// </summary>
        protected int _winStarsCount;
        protected int _gainedScoreAmount;

        /// <summary>
        /// Gate for the reveal methods; it becomes true only at the end of SetScoreData and false
        /// again in Clear.
        /// </summary>
        public bool IsSet { get; private set; }

        protected virtual void SetItemPortrait(UnitType unitType)
        {
            _portraitTargetImage.sprite = SpriteManager.instance.GetUnitImage(unitType);
        }

        protected virtual void HideAllStars()
        {
            foreach (var star in _starsImages)
            {
                star.gameObject.SetActive(false);
            }
        }

        public virtual void SetScoreData(PlayerScoreData data, bool isLocalPlayer, int starPointsAmount)
        {
            _backgroundGradientImage.color = !isLocalPlayer ? _notLocalPlayerColor : _localPlayerBackgroundColor;

            _winStarsCount = starPointsAmount;
            // Hiding first means stars revealed for an earlier player do not stay visible when the
            // row is reused.
            HideAllStars();

            SetItemPortrait(data.UnitType);

            _unitNicknameText.text = data.Name;

            // The score text stays empty and hidden until PlayScoreRuningText counts it up.
            _gainedScoreText.text = string.Empty;
            _gainedScoreText.gameObject.SetActive(false);

            // Stored as an int; PlayScoreRuningText later runs the text toward this value.
            _gainedScoreAmount = (int)data.Score;

            IsSet = true;
        }

        /// <summary>
        /// Shows the star image of given index
        /// </summary>
        /// <param name="starIndex">star index</param>
        public void ShowStarWithIndex(int starIndex)
        {
            if (!IsSet)
                return;

            // With _winStarsCount 2, indices 0 and 1 light up and index 2 is ignored.
            if (starIndex < _winStarsCount)
                _starsImages[starIndex].gameObject.SetActive(true);
        }

        public void PlayScoreRuningText(float runTime)
        {
            if (!IsSet)
                return;

            _gainedScoreText.gameObject.SetActive(true);
            // The count-up is deferred until the helper reports the text object active, since it
            // was activated only on the previous line.
            _gainedScoreText.gameObject.WaitForGameObjectActive().Done(() =>
            {
                _gainedScoreText.RunText(_gainedScoreAmount, runTime, 0, null, "N0");
            });
        }

        public void Clear()
        {
            // Only the flag is reset; portrait, texts and stars keep showing until the next
            // SetScoreData.
            IsSet = false;
        }
    }
}
