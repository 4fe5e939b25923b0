/*
 * Lets the user change their username. Open seeds the input with the current name and enables the
 * update button. A click trims the input, checks it locally, disables the button and sends the
 * request. A 200 response stores the new name in user data and closes the popup. Any other result
 * shows a localized error and enables the button again.
 */
using System.ComponentModel.Design.Serialization;
using Assets.Scripts.Helpers.Requests.User;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using I2.Loc;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    public class UpdateUsernamePopupView : PopupView
    {
        public InputField InputFieldUserName;
        public Transform ErrorFieldsTransform;
        public Text TextError;
        public Button ButtonUpdate;
        
        private string _currentUserName;
        private string _newUserName;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            var updateUserNamePopupParams = (UpdateUserNamePopupParams) navParams;
            InitializeVariables(updateUserNamePopupParams.CurrentUserName);
        }

        protected override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Clears any leftover error whenever the popup is deactivated, so the next Open starts
        /// without a stale message.
        /// </summary>
        void OnDisable()
        {
            DeactivateErrorField();
        }

        void InitializeVariables(string currentUserName)
        {
            _currentUserName = currentUserName;
            InputFieldUserName.text = currentUserName;

            ButtonUpdate.interactable = true;
        }

        void ActivateErrorField(string error, Color32 color)
        {
            TextError.text = error;
            TextError.color = color;
            ErrorFieldsTransform.gameObject.SetActive(true);
        }

        void DeactivateErrorField()
        {
            ErrorFieldsTransform.gameObject.SetActive(false);
            TextError.text = string.Empty;
        }

        bool CheckRequirements(string newUserName)
        {
            if (string.IsNullOrEmpty(newUserName))
            {
                ActivateErrorField(ScriptLocalization.Common_UserName_Empty, Color.red);
                return false;
            }

            // The comparison is exact and case-sensitive, so a change in letter case alone counts
            // as a new name.
            if (_currentUserName.Equals(newUserName))
            {
                ActivateErrorField(ScriptLocalization.Common_UserName_NotChanged, Color.red);
                return false;
            }

            DeactivateErrorField();
            // On success the button stays disabled until the request ends, which blocks duplicate
            // submissions. It is enabled again by a failed response or by the next Open.
            ButtonUpdate.interactable = false;

            return true;
        }

        public void OnUpdateUserNameButtonClicked()
        {
            _newUserName = InputFieldUserName.text.Trim();
            if (!CheckRequirements(_newUserName))
                return;

            UserRequestHelper.UpdateUserName(_newUserName, OnUpdateUserNameRequestFinished);
        }

        void OnUpdateUserNameRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response != null && response.StatusCode == 200)
            {
                _pouSmash.UserData.UserName = _newUserName;
                _pouSmash.UserData.SetUserNameChanged(true);

                Nav.Popup.Close(ContentType.UpdateUserNamePopup);

                return;
            }

            // With no response an empty string is parsed. A null DTO maps to return code 0, which
            // falls to the generic error. Only server code 205 gets the already-owned message.
            var responseJsonParserReader = new JsonReader(response == null ? string.Empty : response.DataAsText);
            var dto = JsonMapper.ToObject<Assets.Scripts.DTOs.BaseDTO>(responseJsonParserReader);

            switch (dto == null ? 0 : dto.ServerReturnCode)
            {
                case 205:
                    ActivateErrorField(ScriptLocalization.Common_UserName_AlreadyOwned, Color.red);
                    break;

                default:
                    ActivateErrorField(ScriptLocalization.Common_Error, Color.red);
                    break;
            }

            ButtonUpdate.interactable = true;
        }
    }
}
