/*
 * On Awake, additively loads the scene at a set build index unless a scene with that index is
 * already loaded. It keeps the previously active scene active, and logs an error when the index is
 * left at -1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Utils
{

    public class LoadSceneAdditiveIfNotLoaded : MonoBehaviour
    {
        [Tooltip("The number of the scene in build settings")]
        [SerializeField] private int _sceneToLoad = -1;

        private void Awake()
        {
            if (_sceneToLoad == -1)
            {
                Debug.LogError("No scene selected");
                return;
            }

            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (SceneManager.GetSceneAt(i).buildIndex == _sceneToLoad)
                    return;
            }
            var currentScene = SceneManager.GetActiveScene();

            SceneManager.LoadScene(_sceneToLoad, LoadSceneMode.Additive);

            // Restores the scene that was active before the load, so the added scene does not
            // replace it.
            SceneManager.SetActiveScene(currentScene);
        }
    }
}
