/*
 * Shows frames per second and ping to the server as numbers that are refreshed every frame and
 * coloured good, decent or bad. Awake reads the client configuration and destroys the object when
 * performance monitoring is off. FPS is derived from Unity's smoothed frame time. Ping is read
 * only while a local player controller exists, so otherwise the ping text keeps its last value.
 */
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Player.Controller;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using UnityEngine;
using UnityEngine.UI;

public class MonitorUI : MonoBehaviour
{
    private const float BAD_PING_VALUE_MIN = 100f;
    private const float DECENT_PING_VALUE_MIN = 50f;
    private const float GOOD_FPS_VALUE_MIN = 25f;
    private const float DECENT_FPS_VALUE_MIN = 15f;
    [Tooltip("The FPS Text value field")]
    [SerializeField]
    private Text _fpsTextValue;
    [Tooltip("The Ping text value field")]
    [SerializeField]
    private Text _pingTextValue;
    [Tooltip("The color good values should have")]
    [SerializeField]
    private Color _goodValueColor;
    [SerializeField]
    [Tooltip("The color decent values should have")]
    private Color _decentValueColor;
    [SerializeField]
    [Tooltip("The color bad values should have")]
    private Color _badValueColor;
    private float _pingValue;
    private float _fpsValue;

    private void Awake()
    {
        var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
        var networkConfiguration = configurationManager.GetConfiguration<ClientConfiguration>();

        if(!networkConfiguration.MonitorPerformance)
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        UpdateFPSText();
        UpdatePingText();
    }

    private void UpdateFPSText()
    {
        _fpsValue = GetFPS();
        // N0 formats with no decimals and with group separators, so 59.6 shows as 60.
        _fpsTextValue.text = _fpsValue.ToString("N0");
        _fpsTextValue.color = GetFPSColor(_fpsValue);
    }

    private void UpdatePingText()
    {
        if(PlayerControllerClient.Me == null)
        {
            return;
        }

        _pingValue = NetworkUtil.GetPingInMilliseconds(PlayerControllerClient.Me.connectionToServer);
        _pingTextValue.text = _pingValue.ToString("N0");
        _pingTextValue.color = GetPingColor(_pingValue);
    }

    private float GetFPS()
    {
        // Example: a smoothed delta of 0.02 s gives 50 FPS.
        return 1f / Time.smoothDeltaTime;
    }

    private Color GetFPSColor(float fpsValue)
    {
        if(fpsValue > GOOD_FPS_VALUE_MIN)
        {
            return _goodValueColor;
        }

        // Exactly 25 fails both checks and falls through to bad, as does exactly 15; 20 gives
        // decent and 26 gives good.
        if(fpsValue < GOOD_FPS_VALUE_MIN && fpsValue > DECENT_FPS_VALUE_MIN)
        {
            return _decentValueColor;
        }

        return _badValueColor;
    }

    private Color GetPingColor(float pingValue)
    {
        if(pingValue > BAD_PING_VALUE_MIN)
        {
            return _badValueColor;
        }

        // A ping of exactly 100 is neither above nor below the bad limit, so it falls through to
        // good; 120 gives bad, 70 gives decent and exactly 50 gives good.
        if(pingValue < BAD_PING_VALUE_MIN && pingValue > DECENT_PING_VALUE_MIN)
        {
            return _decentValueColor;
        }

        return _goodValueColor;
    }
}
