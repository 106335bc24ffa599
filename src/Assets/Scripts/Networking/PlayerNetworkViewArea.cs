/*
 * Keeps a static registry of view areas, each tied to a unit through Init and dropped again when
 * destroyed, and answers whether a transform lies within ViewRange on the horizontal plane. While
 * a spectate target is set, Update moves the area onto that target each frame.
 */
using System.Collections.Generic;
using Assets.Scripts.Spectating;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Networking
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class PlayerNetworkViewArea : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance: an area is only listed after Init, and each Init call adds one
        /// entry, while OnDestroy removes one.
        /// </summary>
        private static readonly List<PlayerNetworkViewArea> _playerNetworkViewAreas = new List<PlayerNetworkViewArea>();

        [JsonProperty]
        public float ViewRange = 50;

        private BaseUnit _unit;

        private Transform _spectateTarget;

        public static List<PlayerNetworkViewArea> PlayerNetworkViewAreas
        {
            get { return _playerNetworkViewAreas; }
        }

        public BaseUnit Unit
        {
            get { return _unit; }
        }

        public void Spectate(ISpectateable spectateable)
        {
            _spectateTarget = spectateable.Transform;
        }

        void Update()
        {
            if (transform == false || _spectateTarget == null)
            {
                return;
            }
            transform.position = _spectateTarget.position;
        }

        public void Init(BaseUnit unit)
        {
            _unit = unit;
            _playerNetworkViewAreas.Add(this);
        }

        void OnDestroy()
        {
            _playerNetworkViewAreas.Remove(this);
        }

        /// <summary>
        /// Sees if the object with the transform falls within our view range
        /// </summary>
        /// <param name="objectToCheck"></param>
        /// <returns></returns>
        public bool IsObjectWithinView(Transform objectToCheck)
        {
            var objectToCheckPos = objectToCheck.position;
            // Height is zeroed on both points so only the X/Z distance counts; for example an
            // object at (30, 100, 40) checked from the origin is 50 away, which still passes the
            // default range of 50.
            objectToCheckPos.y = 0;
            var pos = transform.position;
            pos.y = 0;
            return Vector3.Distance(objectToCheckPos, pos) <= ViewRange;
        }
    }
}
