/*
 * Makes a button pulse while it is active. Awake hides it at start, and each enable starts an
 * endless coroutine. The coroutine tweens the uniform scale from 1 down to 1 minus _scaleAmount
 * and back, over _scaleTime seconds per leg (defaults give 1 to 0.9 to 1), and disabling stops it.
 */
using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;

public class ShopButton : MonoBehaviour
{
	[SerializeField]
	private float _scaleAmount = 0.1f;

	[SerializeField]
	private float _scaleTime = 1.0f;

	void Awake()
	{
		gameObject.SetActive(false);
	}

	public void OnEnable()
	{
		StartCoroutine(Scale());
	}

	public void OnDisable()
	{
		StopAllCoroutines();
	}

	private IEnumerator Scale()
	{
		while(true)
		{
			yield return FastTween.Tween(1.0f, 1.0f - _scaleAmount, _scaleTime, (f) =>
			{
				transform.localScale = Vector3.one * f;
			});

			yield return FastTween.Tween(1.0f - _scaleAmount, 1.0f, _scaleTime, (f) =>
			{
				transform.localScale = Vector3.one * f;
			});
		}
	}
}
