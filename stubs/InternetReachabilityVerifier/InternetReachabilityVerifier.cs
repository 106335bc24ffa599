// Stand-in for the Internet Reachability Verifier asset, written from this project's callers: what the game
// needs verified is that its meta server answers. Every few seconds (of the player loop's real time) it asks
// the meta server endpoint of the settings (ClientConfiguration.MetaServerEndpoint) off the loop's thread;
// the answer is taken, and the status changed, on the loop when a caller reads the status or the time.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.Configuration.Interfaces;
using UnityEngine;

public class InternetReachabilityVerifier
{
    public enum Status
    {
        NetVerified,
        Offline
    }

    public delegate void StatusChangedDelegate(Status newStatus);

    /// <summary>The settings section the endpoint is read from (the game's own ClientConfiguration section).</summary>
    private sealed class ClientConfiguration : IConfigurable
    {
        public string MetaServerEndpoint { get; set; }
    }

    private const float CHECK_INTERVAL = 3f;

    private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(CHECK_INTERVAL) };

    public static readonly InternetReachabilityVerifier Instance = new InternetReachabilityVerifier();

    private readonly string _url;
    private Status _status = Status.NetVerified;
    private float _lastVerifiedTime;
    private float _nextCheckTime;
    private Task<bool> _check;

    public StatusChangedDelegate statusChangedDelegate;

    private InternetReachabilityVerifier()
    {
        _url = new ConfigurationManager(ConfigurationSettings.Instance.Data).GetConfiguration<ClientConfiguration>().MetaServerEndpoint;
        _lastVerifiedTime = Time.realtimeSinceStartup;
    }

    /// <summary>NetVerified while the meta server answered its last check, Offline once a check got no answer.</summary>
    public Status status
    {
        get
        {
            Poll();
            return _status;
        }
    }

    /// <summary>Seconds since the meta server last answered a check; 0 while it is verified.</summary>
    public float getTimeWithoutInternetConnection()
    {
        Poll();
        return _status == Status.NetVerified ? 0f : Time.realtimeSinceStartup - _lastVerifiedTime;
    }

    /// <summary>Checks again now (the answer is taken at the next read).</summary>
    public void forceReverification()
    {
        _nextCheckTime = 0f;
        Poll();
    }

    /// <summary>Takes a finished check's answer and starts the next check when one is due.</summary>
    private void Poll()
    {
        if (_check != null && _check.IsCompleted)
        {
            bool answered = _check.Result;
            _check = null;
            if (answered)
            {
                _lastVerifiedTime = Time.realtimeSinceStartup;
            }
            SetStatus(answered ? Status.NetVerified : Status.Offline);
        }
        if (_check == null && Time.realtimeSinceStartup >= _nextCheckTime)
        {
            _nextCheckTime = Time.realtimeSinceStartup + CHECK_INTERVAL;
            string url = _url;
            _check = Task.Run(() => Answers(url));
        }
    }

    /// <summary>True when the server at <paramref name="url"/> gives any HTTP answer.</summary>
    private static async Task<bool> Answers(string url)
    {
        try
        {
            using (HttpResponseMessage response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void SetStatus(Status value)
    {
        if (value == _status)
        {
            return;
        }
        _status = value;
        if (statusChangedDelegate != null)
        {
            statusChangedDelegate(value);
        }
    }
}
