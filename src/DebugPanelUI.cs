using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Developer panel that reads and writes client configuration flags through toggles.
/// </summary>
public class DebugPanelUI : MonoBehaviour
{
    [SerializeField]
    private Toggle _qaServerToggle;

    [SerializeField]
    private Toggle _devServerToggle;

    [SerializeField]
    private Toggle _debugArmoryToggle;

    [SerializeField]
    private Toggle _connectLocalToggle;

    [SerializeField]
    private Toggle _monitorPerformanceToggle;

    [SerializeField]
    private Toggle _monsterOverrideToggle;

    [SerializeField] 
    private Toggle _tutorialToggle;

    private void Awake()
    {
        // Syncs the toggles before the panel is hidden, so they already match the configuration
        // when it is first shown.
        UpdateToggleButtons();
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Called from the Debug Panel to open the debug panel
    /// </summary>
    public void OpenDebugPanel()
    {
        // Opening is refused outside shared DebugMode; closing has no such check.
        if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
        {
            Debug.LogError("Debug panel can only be opened in Debug Mode");
            return;
        }

        gameObject.SetActive(true);
        // Re-syncs on every open, since the configuration may have changed while the panel was
        // hidden.
        UpdateToggleButtons();
    }

    /// <summary>
    /// Called from the Debug Panel to close the debug panel
    /// </summary>
    public void CloseDebugPanel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called when the developer fllips the switch
    /// </summary>
    public void ToggleDevServer()
    {
        StaticConfigurationManager.ClientConfiguration.UseDevServer = _devServerToggle.isOn;
    }

    /// <summary>
    /// Called when the developer toggles the Qa Server switch
    /// </summary>
    public void ToggleQaServer()
    {
        StaticConfigurationManager.ClientConfiguration.UseQaServer = _qaServerToggle.isOn;
    }
    
    /// <summary>
    /// Called when the developer fllips the switch
    /// </summary>
    public void ToggleArmoryDebug()
    {
        StaticConfigurationManager.ClientConfiguration.DebugArmory = _debugArmoryToggle.isOn;
    }

    /// <summary>
    /// Called when the developer toggles the Connect Local switch
    /// </summary>
    public void ToggleConnectLocal()
    {
        StaticConfigurationManager.ClientConfiguration.ConnectLocal = _connectLocalToggle.isOn;
    }

    /// <summary>
    /// Called when the developer toggles the Monitor Performance switch
    /// </summary>
    public void ToggleMonitorPerformance()
    {
        StaticConfigurationManager.ClientConfiguration.MonitorPerformance = _monitorPerformanceToggle.isOn;
    }

    /// <summary>
    /// Called when the developer toggles the Monster Override switch
    /// </summary>
    public void ToggleMonsterOverride()
    {
        StaticConfigurationManager.ClientConfiguration.MonsterOverride = _monsterOverrideToggle.isOn;
    }

    /// <summary>
    /// Called when the developer toggles the Tutorial switch
    /// </summary>
    public void ToggleTutorial()
    {
        StaticConfigurationManager.ClientConfiguration.TutorialEnabled = _tutorialToggle.isOn;
    }

    /// <summary>
    /// A missing toggle is logged and skipped so the others are still synced. Setting isOn can fire
    /// the toggles' change callbacks and so write the same values back.
    /// </summary>
    private void UpdateToggleButtons()
    {
        if (_qaServerToggle == null)
        {
            Debug.LogError($"Settings Panel: Qa Server toggle button field - missing value");
        }
        else
        {
            _qaServerToggle.isOn = StaticConfigurationManager.ClientConfiguration.UseQaServer;
        }

        if (_debugArmoryToggle == null)
        {
            Debug.LogError($"Settings Panel: Debug Armory toggle button field - missing value");
        }
        else
        {
            _debugArmoryToggle.isOn = StaticConfigurationManager.ClientConfiguration.DebugArmory;
        }

        if (_connectLocalToggle == null)
        {
            Debug.LogError($"Settings Panel: Connect Local toggle button field - missing value");
        }
        else
        {
            _connectLocalToggle.isOn = StaticConfigurationManager.ClientConfiguration.ConnectLocal;
        }
        if (_monitorPerformanceToggle == null)
        {
            Debug.LogError($"Settings Panel: Monitor Perfomance toggle button field - missing value");
        }
        else
        {
            _monitorPerformanceToggle.isOn = StaticConfigurationManager.ClientConfiguration.MonitorPerformance;
        }
        if (_devServerToggle == null)
        {
            Debug.LogError($"Settings Panel: Dev Server toggle button field - missing value");
        }
        else
        {
            _devServerToggle.isOn = StaticConfigurationManager.ClientConfiguration.UseDevServer;
        }

        if (_monsterOverrideToggle == null)
        {
            Debug.LogError($"Settings Panel: Monster Override toggle button field - missing value");
        }
        else
        {
            _monsterOverrideToggle.isOn = StaticConfigurationManager.ClientConfiguration.MonsterOverride;
        }

        if (_tutorialToggle == null)
        {
            Debug.LogError($"Settings Panel: Tutorial toggle button field - missing value");
        }
        else
        {
            _tutorialToggle.isOn = StaticConfigurationManager.ClientConfiguration.TutorialEnabled;
        }
    }
}
