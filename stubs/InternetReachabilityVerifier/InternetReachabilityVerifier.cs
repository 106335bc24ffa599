// Stand-in for the Internet Reachability Verifier asset, written from this project's callers: a
// device service, so no check goes out; the status is the one set on it (verified until then).
using UnityEngine;

public class InternetReachabilityVerifier
{
    public enum Status
    {
        NetVerified
    }

    public delegate void StatusChangedDelegate(Status newStatus);

    public static readonly InternetReachabilityVerifier Instance = new InternetReachabilityVerifier();

    private Status _status = Status.NetVerified;
    private float _lostTime;

    public StatusChangedDelegate statusChangedDelegate;

    /// <summary>
    /// Setting a different status tells statusChangedDelegate; leaving NetVerified starts the
    /// time without a connection.
    /// </summary>
    public Status status
    {
        get { return _status; }
        set
        {
            if (value == _status)
            {
                return;
            }
            if (_status == Status.NetVerified)
            {
                _lostTime = Time.realtimeSinceStartup;
            }
            _status = value;
            if (statusChangedDelegate != null)
            {
                statusChangedDelegate(value);
            }
        }
    }

    /// <summary>Seconds since the connection was last verified; 0 while it is.</summary>
    public float getTimeWithoutInternetConnection()
    {
        return _status == Status.NetVerified ? 0f : Time.realtimeSinceStartup - _lostTime;
    }

    /// <summary>No check goes out from here, so the status stays as set.</summary>
    public void forceReverification()
    {
    }
}
