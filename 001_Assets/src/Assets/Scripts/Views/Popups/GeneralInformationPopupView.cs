/*
 * Open casts the navigation params to GeneralInformationParams and copies its title and message
 * into the two texts before the base class opens the popup; params of any other type throw on the
 * cast.
 */
using Assets.Scripts.Navigation.Models;
using UnityEngine.UI;

namespace Assets.Scripts.Views.Popups
{
    // A title and a message (GeneralInformationParams), closed with its close button.
    public class GeneralInformationPopupView : PopupView
    {
        public Text TitleText;

        public Text GeneralText;

        protected override void Open(NavParams navParams)
        {
            GeneralInformationParams generalInformationParams = (GeneralInformationParams)navParams;
            TitleText.text = generalInformationParams.TitleText;
            GeneralText.text = generalInformationParams.GeneralText;

            base.Open(navParams);
        }
    }
}
