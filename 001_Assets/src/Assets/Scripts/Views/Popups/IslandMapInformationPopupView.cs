using Assets.Scripts.Navigation.Models;

namespace Assets.Scripts.Views.Popups
{
    // The island map's information button opens it (ContentType.IslandMapInformationPopup): a page of help
    // that holds no state of its own, shown and closed as any popup.
    public class IslandMapInformationPopupView : PopupView
    {
    }
}
