/*
 * Wraps a SocialGameServicesManager and keeps, in a BooleanPlayerPrefField defaulting to false,
 * whether the last authentication succeeded. Init authenticates only when that flag is set; every
 * Authenticate result overwrites it, after the optional caller callback has run.
 */
using System;
using Assets.Scripts.Utils;
using MideRel.SocialGameServices;

namespace Assets.Scripts.Managers
{
    public static class CobraSocialGameServicesManager
    {
        private const string SocialGamesPrefabKey = "is_connected_social";
        private static readonly SocialGameServicesManager GameServicesManager;
        private static readonly BooleanPlayerPrefField IsConnectedToSocialServices;

        static CobraSocialGameServicesManager()
        {
            IsConnectedToSocialServices = new BooleanPlayerPrefField(SocialGamesPrefabKey, false);
            GameServicesManager = new SocialGameServicesManager(StaticConfigurationManager.ConfigurationManager, null);
        }

        public static void Init()
        {
            if (IsConnectedToSocialServices)
                Authenticate();
        }

        public static void Authenticate(Action<bool> callback = null)
        {
            GameServicesManager.TryToAuthenticate(didAuthenticate =>
            {
                callback.SafeInvoke(didAuthenticate);
                // A failed attempt clears the flag, so later Init calls skip authentication until
                // an explicit Authenticate succeeds.
                AuthenticateCallback(didAuthenticate);
            });
        }

        private static void AuthenticateCallback(bool didAuthenticate)
        {
            IsConnectedToSocialServices.Value = didAuthenticate;
        }
    }
}
