/*
 * Shows one of two GameObjects to match a Toggle's state. ThisToggle fetches the Toggle and
 * subscribes to its value changes on first use, and Start applies the initial state. Later
 * changes, whether from the Toggle itself or from SetToggleState, flow through OnValueChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(Toggle))]
	public class ToggleOnOff : MonoBehaviour
	{
		[SerializeField]
		private GameObject _onState;

		[SerializeField]
		private GameObject _offState;

		private Toggle _thisToggle;
		
		private Toggle ThisToggle
		{
			get
			{
				if (_thisToggle == null)
				{
					_thisToggle = GetComponent<Toggle>();
					// Subscribing inside the getter means any first access, including
					// SetToggleState before Start, hooks up the listener.
					_thisToggle.onValueChanged.AddListener(OnValueChanged);
				}

				return _thisToggle;
			}
		}

		protected virtual void Start()
		{
			OnValueChanged(ThisToggle.isOn);
		}

		private void OnValueChanged(bool isOn)
		{
			SetVisualState(isOn);
		}

		public void SetToggleState(bool isOn)
		{
			ThisToggle.isOn = isOn;
		}

		public void SetInteractable(bool isInteractable)
		{
			ThisToggle.interactable = isInteractable;
		}

		private void SetVisualState(bool isOn)
		{
			_onState.SetActive(isOn);
			_offState.SetActive(!isOn);
		}

		public void SetAlpha(float alphaValue)
		{
			// Without includeInactive, graphics under the hidden state object are skipped and keep
			// their old alpha.
			Graphic[] graphics = GetComponentsInChildren<Graphic>();

			foreach (var graphic in graphics)
			{
				Color color = graphic.color;
				color.a = alphaValue;
				graphic.color = color;
			}
		}

		protected virtual void OnDestroy()
		{
			ThisToggle.onValueChanged.RemoveListener(OnValueChanged);
		}
    }
}
