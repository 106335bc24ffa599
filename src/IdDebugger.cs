/*
 * Stores the typed id in a static field, which outlives the scene change, then loads the scene at
 * build index 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IdDebugger : MonoBehaviour
{
    [SerializeField]
    private InputField _input;

    private static string _debugId;

    public static string DebugId
    {
        get
        {
            return _debugId;
        }
    }

    public void Clicked()
    {
        _debugId = _input.text;
        SceneManager.LoadScene(0);
    }
}
