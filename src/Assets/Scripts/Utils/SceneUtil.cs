/*
 * Wraps Unity's SceneManager for loading and unloading scenes by build index. Loads are skipped
 * when the scene is already loaded, and the bool results report whether a load was started rather
 * than finished. WaitForScene and WaitForActiveScene turn a polled condition into a promise with a
 * timeout. The persistent additive load chains onto WaitForScene to keep the new scene's root
 * objects across later scene changes.
 */
using System;
using System.Collections;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Utils
{
	public static class SceneUtil
	{
		public static bool IsPlaying
		{
			get;
			private set;
		}

		static SceneUtil()
		{
			IsPlaying = true;
		}
		
		public static bool IsSceneLoaded(int sceneIndex)
		{
			return UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(sceneIndex).isLoaded;
		}

		public static bool TryLoadSceneSingle(int sceneIndex, bool loadAsync = false)
		{
			return InternalTryLoadScene(sceneIndex, LoadSceneMode.Single, loadAsync);
		}

		public static bool TryLoadSceneAdditive(int sceneIndex, bool loadAsync = false)
		{
			return InternalTryLoadScene(sceneIndex, LoadSceneMode.Additive, loadAsync);
		}	

		/// <summary>
		/// A persistent scene's root objects are kept, once it has loaded, when the scenes around it change.
		/// </summary>
		public static bool TryLoadSceneAdditive(SceneIndexEnum sceneIndex, bool isPersistent)
		{
			// This overload always loads synchronously; the persistence step still waits on the
			// promise before reading the scene's root objects.
			bool isLoading = TryLoadSceneAdditive((int)sceneIndex);
			if (isLoading && isPersistent)
			{
				WaitForScene((int)sceneIndex).Done(() =>
				{
					foreach (GameObject rootObject in SceneManager.GetSceneByBuildIndex((int)sceneIndex).GetRootGameObjects())
					{
						UnityEngine.Object.DontDestroyOnLoad(rootObject);
					}
				});
			}
			return isLoading;
		}
		
		private static bool InternalTryLoadScene(int sceneIndex, LoadSceneMode loadSceneMode, bool loadAsync = false)
		{
			bool isAlreadyLoaded = IsSceneLoaded(sceneIndex);
			if (isAlreadyLoaded)
			{
				return false;
			}
	
			if (loadAsync)
			{
				// The returned AsyncOperation is discarded, so callers that need to know when the
				// load completes must use WaitForScene.
				SceneManager.LoadSceneAsync(sceneIndex, loadSceneMode);
			}
			else
			{
				SceneManager.LoadScene(sceneIndex, loadSceneMode);
			}
	
			return true;
		}
		
		public static IPromise WaitForScene(int sceneIndex, float timeout = 5.0f)
		{
			return PromiseUtils.WaitForCondition(() => IsSceneLoaded(sceneIndex), timeout);
		}

		public static IPromise WaitForActiveScene(int sceneIndex, float timeout = 5.0f)
		{
			return PromiseUtils.WaitForCondition(() => SceneManager.GetActiveScene().buildIndex == sceneIndex, timeout);
		}

		public static IEnumerator UnloadScenes(params int[] scenesToUnload)
		{
			if ((scenesToUnload == null) || (scenesToUnload.Length == 0))
			{
				yield break;
			}

			var scenesToUnloadCount = scenesToUnload.Length;
			for (int sceneIndex = 0; sceneIndex < scenesToUnloadCount; sceneIndex++)
			{
				int targetScene = scenesToUnload[sceneIndex];
				if (!IsSceneLoaded(targetScene))
				{
					Debug.LogWarningFormat("Tried to Unload scene: {0}, but this scene is not loaded", SceneManager.GetSceneByBuildIndex(targetScene).name);
					continue;
				}
			
				// Scenes unload one at a time, each awaited before the next; indexes that are not
				// loaded log a warning and are skipped.
				yield return SceneManager.UnloadSceneAsync(targetScene);
			}
		}
	}
}
