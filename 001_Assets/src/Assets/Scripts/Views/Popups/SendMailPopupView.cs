/*
 * Collects a mail subject and body, checks that neither is empty, and sends them through
 * ServiceRequestHelper.SendMail. Every Open clears both fields and re-enables the send and close
 * buttons. A passing check disables both buttons while the request runs. The response callback
 * either shows an inline error and re-enables the buttons, or, on HTTP 200, closes this popup. It
 * then waits for the navigation's Closed event for SendMailPopup before opening a success confirm
 * popup.
 */
using Assets.Scripts.DTOs;
using Assets.Scripts.Helpers.Requests.Service;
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
    public class SendMailPopupView : PopupView
    {
        public InputField InputFieldSubject;
        public InputField InputFieldBody;


        /// <summary>
        /// Container for the inline error, shown and hidden as a whole; TextError inside it carries
        /// the message.
        /// </summary>
        public Transform ErrorFieldsTransform;

        public Text TextError;

        public Button ButtonSendMail;
        public Button ButtonClose;

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            InitializeVariables();
        }

        protected override void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Hiding the error here means a later Open never shows a message left over from an earlier
        /// attempt.
        /// </summary>
        private void OnDisable()
        {
            DeactivateErrorField();
        }

        /// <summary>
        /// Runs on every Open, so text typed earlier and buttons left disabled by a send that never
        /// came back do not carry over.
        /// </summary>
        private void InitializeVariables()
        {
            InputFieldSubject.text = string.Empty;
            InputFieldBody.text = string.Empty;
            ButtonSendMail.interactable = true;
            ButtonClose.interactable = true;
        }

        private void ActivateErrorField(string error, Color32 color)
        {
            TextError.text = error;
            TextError.color = color;
            ErrorFieldsTransform.gameObject.SetActive(true);
        }

        private void DeactivateErrorField()
        {
            ErrorFieldsTransform.gameObject.SetActive(false);
            TextError.text = string.Empty;
        }

        /// <summary>
        /// The subject is checked before the body, so only the first failing message is shown. For
        /// subject "Hi" and body "", the popup shows "Body is empty", returns false and leaves the
        /// buttons as they were. On success both buttons are disabled until
        /// OnSendMailRequestFinished turns them back on.
        /// </summary>
        private bool CheckRequirements(string subject, string body)
        {
            if (string.IsNullOrEmpty(subject))
            {
                ActivateErrorField("Subject is empty", Color.red);
                return false;
            }

            if (string.IsNullOrEmpty(body))
            {
                ActivateErrorField("Body is empty", Color.red);
                return false;
            }

            DeactivateErrorField();
            ButtonSendMail.interactable = false;
            ButtonClose.interactable = false;
            return true;
        }

        public void OnSendMailButtonClicked()
        {
            if (!CheckRequirements(InputFieldSubject.text, InputFieldBody.text))
                return;

            ServiceRequestHelper.SendMail(InputFieldSubject.text, InputFieldBody.text, OnSendMailRequestFinished);
        }

        /// <summary>
        /// A null response or a status code other than 200 counts as failure. The body is parsed as
        /// a BaseDTO only when a response exists and its status is not 0, and only ServerReturnCode
        /// CouldntSendMail gets its own message.
        /// </summary>
        private void OnSendMailRequestFinished(HTTPRequest originalrequest, HTTPResponse response)
        {
            if (response == null || response.StatusCode != 200)
            {
                if (response != null && response.StatusCode != 0 &&
                    JsonMapper.ToObject<BaseDTO>(new JsonReader(response.DataAsText)).ServerReturnCode ==
                    (int) ErrorCodes.CouldntSendMail)
                {
                    //Couldn't sent mail
                    ActivateErrorField("Couldn't send mail",Color.red);
                }
                else
                {
                    ActivateErrorField(ScriptLocalization.Common_Error,Color.red);
                }

                // Both buttons are re-enabled only on failure, so the user can retry or leave.
                ButtonSendMail.interactable = true;
                ButtonClose.interactable = true;
            }
            else
            {
                // Subscribing before Close lets the handler catch the Closed event raised by this
                // very close.
                Nav.Popup.Closed += SendMailPopup_Closed;

                Nav.Popup.Close(ContentType.SendMailPopup);
            }
        }

        /// <summary>
        /// Closed fires for every popup, so others are ignored. Unsubscribing first makes the
        /// success popup open once per send.
        /// </summary>
        private void SendMailPopup_Closed(ContentType contentType)
        {
            if (contentType != ContentType.SendMailPopup)
                return;
            
            Nav.Popup.Closed -= SendMailPopup_Closed;
            Nav.Popup.OpenPopup(new ConfirmPopupParams(ScriptLocalization.Common_Success,ScriptLocalization.Common_Close));
        }
    }
}
