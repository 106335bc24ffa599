/*
 * Gives a client id: the device's unique identifier on builds, or "editor" plus a number chosen
 * once when the class is first used.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class IdUtil
    {
        private static readonly int randomNumber;

        static IdUtil()
        {
            randomNumber = Random.Range(100000, 1000000000);
        }

        public static string GetClientId()
        {
            if (Application.isEditor)
            {
                return "editor" + randomNumber;
            }
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
