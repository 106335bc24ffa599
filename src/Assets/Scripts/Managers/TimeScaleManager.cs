/*
 * Gates and eases Unity's global Time.timeScale. A static flag decides whether SetTimeScale has
 * any effect. A scene change or a client disconnect clears that flag and snaps the scale back to
 * DEFAULT_TIME_SCALE. The tween methods record the scale at tween start so that
 * ResetTimeScaleTween can ease back to it. Each tween hands SetTimeScale to FastTween as its
 * setter, so tweened values pass the same flag check and change nothing once manipulation is
 * disabled.
 */
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
	public static class TimeScaleManager
	{
		public const float DEFAULT_TIME_SCALE = 1;

		static bool _canManipulateTimeScale;
		/// <summary>
		/// Set when either SetTimeScaleTween starts and cleared only after a reset tween finishes;
		/// while null, ResetTimeScaleTween exits at once without touching the scale.
		/// </summary>
		static float? _previousTimeScale;

		static TimeScaleManager()
		{
			_canManipulateTimeScale = true;

			SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
			WelrenexNetworkManager.ClientDisconnectedFromServer += OnClientDisconnectedFromServer;
		}

		static void OnClientDisconnectedFromServer()
		{
			SetCanManipulateTimeScale(false, true);
		}

		static void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene scene)
		{
			SetCanManipulateTimeScale(false, true);
		}

		public static void SetCanManipulateTimeScale(bool canManipulate, bool forceDefaultTimeScale = false)
		{
			_canManipulateTimeScale = canManipulate;

			if (!forceDefaultTimeScale)
			{
				return;
			}

			Time.timeScale = DEFAULT_TIME_SCALE;
		}

		public static void SetTimeScale(float timeScale)
		{
			if (!_canManipulateTimeScale)
			{
				return;
			}

			Time.timeScale = timeScale;
		}

		public static IEnumerator ResetTimeScaleTween(float duration)
		{
			if (!_previousTimeScale.HasValue) yield break;

			var targetTimeScale = _previousTimeScale.Value;

			// Eases from the current scale, not from the value the earlier tween ended on, so a
			// scale changed in between still lands on the recorded target.
			yield return TweenTimeScale(duration, Time.timeScale, targetTimeScale);

			_previousTimeScale = null;
		}

		public static IEnumerator SetTimeScaleTween(float duration, float endTimeScale)
		{
			_previousTimeScale = Time.timeScale;

			yield return TweenTimeScale(duration, Time.timeScale, endTimeScale);
		}

		public static IEnumerator SetTimeScaleTween(float duration, float startTimeScale, float endTimeScale)
		{
			_previousTimeScale = Time.timeScale;

			yield return TweenTimeScale(duration, startTimeScale, endTimeScale);
		}

		static IEnumerator TweenTimeScale(float duration, float startTimeScale, float endTimeScale)
		{
			yield return FastTween.Tween(startTimeScale, endTimeScale, duration, SetTimeScale, TweenEases.EaseType.easeInOutCubic);
		}
	}
}
