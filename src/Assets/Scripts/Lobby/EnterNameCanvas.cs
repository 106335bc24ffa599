/*
 * Collects a player name, sends it to the meta server and, on success, stores it on the login
 * response, notifies NameSet subscribers once and hides itself. The input field is locked while
 * the request is pending and unlocked whichever way the reply goes.
 */
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using GameServerComms = MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby
{
    public class EnterNameCanvas : MonoBehaviour
    {
        [SerializeField]
        private InputField _nameInputField;

        public event System.Action NameSet;

        void OnDestroy()
        {
            NameSet = null;
        }

        public void DisplaySetName()
        {
            gameObject.SetActive(true);
        }

        public void OnClickedSaveName()
        {
            var name = _nameInputField.text.Trim();
            // Names shorter than three characters after trimming are ignored with no feedback,
            // e.g. "  ab " trims to "ab" and returns here.
            if (name.Length < 3)
            {
                return;
            }

            _nameInputField.readOnly = true;
            MetaServerWrapper.SetName(name, SetNameCallback);
        }

        void SetNameCallback(GameServerComms.Response<BaseResponse> response)
        {
            _nameInputField.readOnly = false;
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogError(response);
                return;
            }

            NameSet.SafeInvoke();
            // Subscribers are cleared after one call, so a later successful save notifies nobody.
            NameSet = null;
            MetaServerWrapper.LoginResponse.Name = _nameInputField.text.Trim();
            gameObject.SetActive(false);
        }
    }
}
