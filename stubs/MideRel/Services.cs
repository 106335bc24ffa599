// Stand-in for the maker's wrappers of outside services (MideRel.SocialGameServices, MideRel.Analytics,
// MideRel.Facebook), written from this project's callers. None of those services is reached from
// here: sign-in answers "not signed in", Facebook initialises and drops the events it is given.
using System;
using System.Collections.Generic;
using MideRel.Configuration.Concrete;
using MideRel.Facebook.DataTypes;
using MideRel.Facebook.DataTypes.SdkCallResults;

namespace MideRel.SocialGameServices
{
    /// <summary>Platform game-services sign-in (no platform service here).</summary>
    public class SocialGameServicesManager
    {
        private readonly Action<bool> _authenticationChanged;

        public SocialGameServicesManager(ConfigurationManager configurationManager, Action<bool> authenticationChanged)
        {
            _authenticationChanged = authenticationChanged;
        }

        public void TryToAuthenticate(Action<bool> callback)
        {
            callback?.Invoke(false);
            _authenticationChanged?.Invoke(false);
        }
    }
}

namespace MideRel.Analytics
{
    /// <summary>Base of every analytics event; the event is named after its class.</summary>
    public abstract class AbstractAnalyticsEvent
    {
        public virtual string EventName
        {
            get { return GetType().Name; }
        }
    }
}

namespace MideRel.Facebook.DataTypes
{
    public enum FacebookSdkCallFailReason
    {
        NotInitialized
    }
}

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
    public class FacebookSdkInitializedResult
    {
        public FacebookSdkInitializedResult(string appId)
        {
            AppId = appId;
        }

        public string AppId { get; private set; }

        public override string ToString()
        {
            return "Initialized " + AppId;
        }
    }
}

namespace MideRel.Facebook
{
    public interface IFacebookManager
    {
        void Initialize(Action<FacebookSdkInitializedResult> initialized, Action<FacebookSdkCallFailReason> failed, string appId);

        void LogAppEvent(string eventName, float? value, Dictionary<string, object> parameters, Action<FacebookSdkCallFailReason, string> failed);
    }

    public class JellyFacebookManager : IFacebookManager
    {
        private bool _isInitialized;

        public void Initialize(Action<FacebookSdkInitializedResult> initialized, Action<FacebookSdkCallFailReason> failed, string appId)
        {
            _isInitialized = true;
            initialized?.Invoke(new FacebookSdkInitializedResult(appId));
        }

        public void LogAppEvent(string eventName, float? value, Dictionary<string, object> parameters, Action<FacebookSdkCallFailReason, string> failed)
        {
            if (!_isInitialized)
            {
                failed?.Invoke(FacebookSdkCallFailReason.NotInitialized, eventName);
            }
        }
    }
}
