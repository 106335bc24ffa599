// Stand-in for the engine's UI controls (Button, Toggle, Slider ...), written from this project's callers:
// they hold their values, a changed value raises the control's event, and code may invoke the events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Controls keep plain values; only Toggle and Slider raise their events on a change.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }
    }

    public class Toggle : Selectable
    {
        private bool _isOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }
    }

    public class Slider : Selectable
    {
        private float _value;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>The value, clamped between minValue and maxValue; a change raises onValueChanged.</summary>
        public float value
        {
            get => _value;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (_value == clamped) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public float normalizedValue
        {
            get => Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// Unity clamps a Scrollbar's value to 0–1 and raises onValueChanged; this stub stores any
        /// value and has no event.
        /// </summary>
        public float value { get; set; }
        public float size { get; set; } = 0.2f;
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        public bool readOnly { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
    }

    public class Dropdown : Selectable
    {
        /// <summary>
        /// Unity clamps Dropdown.value to the options and raises onValueChanged; this stub stores
        /// any value without an event.
        /// </summary>
        public int value { get; set; }
        public List<OptionData> options { get; set; } = new List<OptionData>();

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string text in texts) options.Add(new OptionData { text = text });
        }

        [Serializable]
        public class OptionData
        {
            public string text;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }
}
