/*
 * Keeps a cached flag for whether the reachability verifier has confirmed internet access, and
 * combines it with Unity's reachability to build a display label. The static constructor seeds the
 * flag from the verifier's current status and then subscribes, so each later status change updates
 * it.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// A util class that checks the internet connection
    /// </summary>
    public static class InternetChecker
    {
        public static bool IsConnected { get; private set; }

        #region Internet types

        private const string NO_CONNECTION = "No Active Connection";
        private const string WIFI_NETWORK = "WiFi Connection";
        private const string CARRIER_NETWORK = "Cellular Carrier Connection";
        private const string PC_NETWORK = "PC Connection";

        #endregion

        /// <summary>
        /// Runs once, before any member is first used, so IsConnected is already seeded when
        /// GetConnectionType first reads it.
        /// </summary>
        static InternetChecker()
        {
            // Initial call
            OnInternetStatusChanged(InternetReachabilityVerifier.Instance.status);
            InternetReachabilityVerifier.Instance.statusChangedDelegate +=
                OnInternetStatusChanged;
        }

        /// <summary>
        /// Called whenever the internet status was changed
        /// </summary>
        private static void OnInternetStatusChanged(InternetReachabilityVerifier.Status newStatus)
        {
            // Only the verified status counts as connected; any other status sets the flag to
            // false.
            IsConnected = newStatus == InternetReachabilityVerifier.Status.NetVerified;
        }

        /// <summary>
        /// Returns the connection type
        /// </summary>
        public static string GetConnectionType()
        {
            // No internet
            if (!IsConnected)
                return NO_CONNECTION;

            // Determine which connection type we have:
            switch (Application.internetReachability)
            {
                // Reached when the verifier reports a connection but Unity reports no
                // reachability; the label then still says there is no connection.
                case NetworkReachability.NotReachable:
                    return NO_CONNECTION;

                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    return CARRIER_NETWORK;

                // A local-area connection gets the WiFi label.
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    return WIFI_NETWORK;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
