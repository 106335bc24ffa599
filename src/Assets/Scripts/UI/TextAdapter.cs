/*
 * Wraps whichever text component is on this GameObject behind one text property and a shared
 * MaskableGraphic, preferring a TextMeshProUGUI and falling back to a legacy Text. TryInit looks
 * the components up lazily, so the property also works when read before Awake.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class TextAdapter : MonoBehaviour
    {
        private TextMeshProUGUI _textMeshProText;

        private Text _unityText;

        private bool _isInit;

        private void Awake()
        {
            TryInit();
        }

        public new string text
        {
            get
            {
                TryInit();
                // Reads the TextMeshPro text when that component was found, otherwise the legacy
                // Text.
                return _textMeshProText != null ? _textMeshProText.text : _unityText.text;
            }
            set
            {
                TryInit();
                // ReSharper disable once AssignNullToNotNullAttribute
                if (_textMeshProText != null) _textMeshProText.text = value;
                else _unityText.text = value;
            }
        }

        /// <summary>
        /// The found component as its common base type, for callers that need graphic settings
        /// rather than text.
        /// </summary>
        public MaskableGraphic BaseText { get; private set; }

        private void TryInit()
        {
            if(_isInit)
            {
                return;
            }
            _textMeshProText = GetComponent<TextMeshProUGUI>();
            if (_textMeshProText != null)
            {
                BaseText = _textMeshProText;
                return;
            }

            _unityText = GetComponent<Text>();

            // With neither component present it throws, naming the GameObject.
            if (_textMeshProText == null && _unityText == null)
            {
                throw new Exception($"TextAdapter on gameobject '{name}' with no text component.");
            }

            BaseText = _unityText;
            _isInit = true;
        }
    }
}
