/*
 * Exposes the player-name input field and raises ConnectionSelected with the chosen Host, Local or
 * Remote type whenever SelectConnection is called.
 */
using System;
using Assets.Scripts.Networking.Meta;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class NetworkUI : MonoBehaviour
    {
        public enum ConnectionType
        {
            Host,
            Local,
            Remote
        }

        public event Action<ConnectionType> ConnectionSelected;

        [SerializeField]
        private InputField _nameField;

        public InputField NameField { get { return _nameField; } }

        public void SelectConnection(ConnectionType type)
        {
            ConnectionSelected.SafeInvoke(type, true);
        }
    }
}
