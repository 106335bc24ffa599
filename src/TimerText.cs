/*
 * Counts down on a Text label, showing whole seconds rounded up and optionally pulsing the label's
 * scale whenever the shown number changes. StartCountdown configures and enables the component.
 * Update ticks until zero, then calls the callback and disables itself. StopCountdown ends the
 * countdown early but still calls the callback.
 */
using System;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TimerText : MonoBehaviour
{
	private bool _pulsate;
	private float _pulsateAmount;
	private float _pulsateTime;
	private float _time;
	private Text _text;
	private Action _callback;
	private int _previousTime;
	private Vector3 _originalScale;

	public void StartCountdown(float time, Action callback = null, bool pulsate = true, float pulsateAmount = 0.2f,
		float pulsateTime = 0.8f)
	{
		if (_text == null)
		{
			_text = GetComponent<Text>();
			_originalScale = _text.rectTransform.localScale;
		}

		_previousTime = -1;
		_pulsate = pulsate;
		_time = time;
		_callback = callback;
		_pulsateAmount = 1f + pulsateAmount;
		_pulsateTime = pulsateTime;
		_text.rectTransform.localScale = _originalScale;
		// A time of zero or less leaves the component disabled, so nothing is shown and the
		// callback is not called.
		enabled = _time > 0;
	}

	public void StopCountdown()
	{
		_time = 0;
		enabled = false;
		_callback.SafeInvoke();
	}

	private void Update()
	{
		if (_text == null)
		{
			// Until StartCountdown has run, an enabled component does nothing here.
			return;
		}

		// Rounded up, so 2.3 seconds shows 3; because _previousTime starts at −1, the first frame
		// always pulses.
		var roundedTime = Mathf.CeilToInt(_time);
		_text.text = roundedTime.ToString("N0");

		if(_pulsate && _previousTime != roundedTime)
		{
			Pulsate();
		}
		_previousTime = roundedTime;
		_time -= Time.deltaTime;

		if (_time <= 0f)
		{
			_callback.SafeInvoke();
			enabled = false;
		}
	}

	private void Pulsate()
	{
		// Scale eases from 1 + pulsateAmount back to 1, e.g. from 1.2 to 1 with the defaults.
		StartCoroutine(FastTween.Tween(_pulsateAmount, 1f, _pulsateTime,
							f => { _text.rectTransform.localScale = _originalScale*f; },
							TweenEases.EaseType.easeInOutCubic, null, true));
	}
}
