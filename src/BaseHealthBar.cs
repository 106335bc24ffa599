/*
 * Base for health bar UI. Awake finds a CanvasFollowWorldObject among the children and subscribes
 * to its IsInScreen event, so SetVisibility runs whenever that object reports moving on or off
 * screen, and OnDestroy removes the subscription. Subclasses supply targeting, colours and the
 * actual showing and hiding, and any override of Awake or OnDestroy has to call the base version
 * to keep this wiring.
 */
using Assets.Scripts;
using UnityEngine;

public abstract class BaseHealthBar : MonoBehaviour
{
	#region Protected members

	protected bool _shouldShowHealthBar = true;

	protected CanvasFollowWorldObject _canvasFollowWorldObject { get; private set; }

	#endregion

	#region Unity methods

	protected virtual void Awake()
	{
		_canvasFollowWorldObject = GetComponentInChildren<CanvasFollowWorldObject>();
		if (_canvasFollowWorldObject)
		{
			// Removing the handler before adding it keeps a single subscription even if Awake runs
			// more than once.
			_canvasFollowWorldObject.IsInScreen -= OnIsInScreen;
			_canvasFollowWorldObject.IsInScreen += OnIsInScreen;
		}
	}

	private void OnIsInScreen(bool isOnScreen)
	{
		SetVisibility(isOnScreen);
	}

	public void SetShouldShowHealthBar(bool shouldShow)
	{
		_shouldShowHealthBar = shouldShow;
	}

	protected virtual void OnDestroy()
	{
		if (_canvasFollowWorldObject != null)
		{
			_canvasFollowWorldObject.IsInScreen -= OnIsInScreen;
		}
	}

	#endregion

	#region Abstract Methods

	public abstract GameObject Container { get; }
	public abstract bool IsMainHealthBar { get; set; }
	public abstract void SetTarget(Damageable target, Transform followTarget, Vector3 uiOffset, bool destroyOnDeath = true, bool follow = false);
	public abstract void SetVisibility(bool show);
	public abstract void SetColors(Color lightColor, Color darkColor);
	protected abstract void ClearEventListenersFromCurrentTarget();

	#endregion
}
