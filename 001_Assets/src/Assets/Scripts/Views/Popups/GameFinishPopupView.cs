/*
 * Popup view with no behavior of its own: Open and Close only forward to the PopupView base class,
 * so all of its handling comes from there.
 */
using I2.Loc;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;
using Assets.Scripts.Navigation.Models;
using UnityEngine.UI;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using Assets.Scripts.Common;



namespace Assets.Scripts.Views.Popups
{
    public class GameFinishPopupView : PopupView
    {
        #region BaseView
        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);
        }

        protected override void Close()
        {
            base.Close();
        }
        #endregion
    }
}
