using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network
{
    /// <summary>
    /// The network side of a gunner unit: seats the gunner in the vehicle or turret it was
    /// spawned for.
    /// </summary>
    public class BaseNetworkedGunner : NetworkBehaviour
    {
        /// <summary>
        /// Server side: the mountable unit with that netId takes this gunner and is no longer
        /// free for others.
        /// </summary>
        [Server]
        public void SetAttachedUnitId(uint mountableUnitNetId)
        {
            GameObject mountableObject = NetworkServer.FindLocalObject(new NetworkInstanceId(mountableUnitNetId));
            BaseNetworkedMountableUnit mountableUnit = mountableObject != null ? mountableObject.GetComponent<BaseNetworkedMountableUnit>() : null;
            if (mountableUnit == null)
            {
                Debug.LogWarningFormat("No mountable unit with net id {0} for gunner {1}", mountableUnitNetId, name);
                return;
            }

            mountableUnit.SetIsFree(false);
            mountableUnit.SetAttachedGunner(GetComponent<BaseGunnerUnit>());
        }
    }
}
