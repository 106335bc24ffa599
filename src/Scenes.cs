using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Build indexes of scenes in the build settings; the order there must match these numbers.
/// </summary>
public static class Scenes
{
	public const int Preloader = 0;
	public const int Lobby = 1;
	public const int Game = 2;
	public const int SharedElements = 3;
	public const int Store = 4;
	public const int TutorialElements = 5;

	/// <summary>
	/// Chooses the load path from whichever scene is loaded; Game is checked first so an existing
	/// game scene is reloaded, never doubled.
	/// </summary>
	public static void LoadOrReloadGameScene()
	{
		if (SceneUtil.IsSceneLoaded(Game))
		{
			ReloadGameScene();
			return;
		}
		if (SceneUtil.IsSceneLoaded(Preloader))
		{
			LoadGameSceneFromPreloaderScene();
			return;
		}
		if (SceneUtil.IsSceneLoaded(Lobby))
		{
			LoadGameSceneFromLobbyScene();
			return;
		}
	}

	public static void ReloadGameScene()
	{
		if (!SceneUtil.IsSceneLoaded(Game))
		{
			return;
		}
		if (PlayerControllerClient.Me != null)
		{
			// Disconnecting before the unload keeps the player's networked objects from outliving
			// the scene.
			PlayerControllerClient.Me.ForceClientDisconnect(true);
		}
		JBMonoHelper.HelperGameObject.StartCoroutine(InternalReloadGameScene());
	}

	private static IEnumerator InternalReloadGameScene()
	{
		ArmoryUiManager.instance.Hide();
		PopupManager.instance.Close(true, PopupTerminationType.ForcefullyClosed);

		// unload current game scene...
		yield return SceneUtil.UnloadScenes(Scenes.Game);
		// load a new one on the top of loaded ones...
		yield return SceneManager.LoadSceneAsync(Game, LoadSceneMode.Additive);
		// set it as active so lighting, reflections and navmeshes are changed...
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Game));
	}

	public static void ReturnToPeloaderScene()
	{
    	if (SceneUtil.IsSceneLoaded(Preloader))
        {
		    return;
        }
        
		int[] sceneIndexesToUnload = null;
		
    	// From the lobby the store scene is unloaded too; a null list is passed when neither lobby
    	// nor game is active.
    	if (SceneManager.GetActiveScene().buildIndex == Lobby)
		{    
			sceneIndexesToUnload = new[] { Store, Lobby };
    	}
		
    	if (SceneManager.GetActiveScene().buildIndex == Game)
		{
    		if (PlayerControllerClient.Me != null)
			{
    			PlayerControllerClient.Me.ForceClientDisconnect(true);
			}
    		sceneIndexesToUnload = new[] { Game };
    	}
		
		JBMonoHelper.HelperGameObject.StartCoroutine(InternalReturnToPreloaderAndUnloadScenes(sceneIndexesToUnload));
	}

	public static Coroutine LoadGameSceneFromLobbyScene()
	{
		return SceneUtil.IsSceneLoaded(Game) ? 
			null : 
			JBMonoHelper.HelperGameObject.StartCoroutine(InternalLoadGameSceneAndUnloadScenes(new []{ Lobby }));
	}

	public static Coroutine LoadGameSceneFromPreloaderScene()
	{
		return SceneUtil.IsSceneLoaded(Game) ? 
			null : 
			JBMonoHelper.HelperGameObject.StartCoroutine(InternalLoadGameSceneAndUnloadScenes(new []{ Preloader }));
	}

	// internal methods...
	private static IEnumerator InternalReturnToPreloaderAndUnloadScenes(int[] scenesToUnload)
	{
		ArmoryUiManager.instance.Hide();

		PopupManager.instance.Close(true, PopupTerminationType.ForcefullyClosed);
		if (TutorialFlowManager.instance != null)
		{
			TutorialFlowManager.instance.TryStopTutorialFlow();
		}
        
		// unload current scenes...
		yield return SceneUtil.UnloadScenes(scenesToUnload);
		// load preloader scene on the top of loaded ones...
		yield return SceneManager.LoadSceneAsync(Preloader, LoadSceneMode.Additive);
		// set it as active so lighting, reflections and navmeshes are changed...
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Preloader));
	}

	/// <summary>
	/// Order matters: the new scene loads and becomes active before the old ones unload, so an
	/// active scene always exists.
	/// </summary>
	private static IEnumerator InternalLoadGameSceneAndUnloadScenes(int[] scenesToUnload)
	{
		// destroy UI event system's game object if exist...
		if (EventSystem.current != null && EventSystem.current.gameObject != null)
		{
			// The old event system is destroyed because the incoming scene brings its own, and two
			// cannot be active at once.
			Object.Destroy(EventSystem.current.gameObject);
		}
		
		if (TutorialFlowManager.instance != null)
		{
			TutorialFlowManager.instance.TryStopTutorialFlow();
		}
        
		// load game scene on the top of loaded ones...
		yield return SceneManager.LoadSceneAsync(Game, LoadSceneMode.Additive);
		// set it as active so lighting, reflections and navmeshes are changed...
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Game));
		// unload current scenes...
		yield return SceneUtil.UnloadScenes(scenesToUnload);
    }
}
