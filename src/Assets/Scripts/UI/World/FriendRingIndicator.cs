/*
 * Tints a ring according to in-session friend type. It pushes the serialized friend or squad
 * colour into the tint property of the required MaterialController, which is cached in Awake.
 */
using System;
using Assets.Scripts.FX;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.UI.World
{
    [RequireComponent(typeof(MaterialController))]
    public class FriendRingIndicator : MonoBehaviour
    {        
        // managed privately
        private MaterialController _materialController;

        // set visually
        [SerializeField]
        private Color _friendColor = Color.blue;
        [SerializeField]
        private Color _squadColor = Color.green;

        private void Awake()
        {
            _materialController = GetComponent<MaterialController>();
        }

        /// <summary>
        /// Must run after Awake, since the controller is cached there.
        /// </summary>
        public void BindToFriendType(InSessionFriendType type)
        {
            switch (type)
            {
                case InSessionFriendType.Friend:
                    _materialController.SetMaterialProperty(MaterialProperty.TintColor, _friendColor);
                    break;
                case InSessionFriendType.SquadMate:
                    _materialController.SetMaterialProperty(MaterialProperty.TintColor, _squadColor);
                    break;
                default:
                    // Any other value throws instead of leaving the previous tint in place.
                    throw new ArgumentOutOfRangeException("type", type, null);                    
            }
        }



    }
}
