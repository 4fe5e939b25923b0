/*
 * Shows and hides a popup object: opening activates it and asks the InternetCheckController
 * singleton to set its canvas variables, while closing deactivates it and then raises Closed.
 */
using Assets.Scripts.Common;
using System;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    public class WaitingResponsePopupView : MonoBehaviour
    {
        public Action Closed;

        public void Open()
        {
            gameObject.SetActive(true);
            InternetCheckController.Instance.SetCanvasVariables();
        }

        public void Close()
        {
            gameObject.SetActive(false);
            Closed?.Invoke();
        }
    }
}
