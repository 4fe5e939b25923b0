using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Navigation
{
    // Opens popups over one another; closing the top one brings back the one below
    // (ContentManagerBase keeps the stack and raises Closed once the popup's animation has ended).
    public class PopupManager : ContentManagerBase
    {
        private ContentBase _closingView;

        public PopupView ActivePopupView
        {
            get { return (PopupView)ActiveView; }
        }

        public ContentBase Open(ContentType contentType)
        {
            return Open(new NavParams(contentType));
        }

        public ContentBase OpenPopup(ContentType contentType)
        {
            return Open(new NavParams(contentType));
        }

        public ContentBase OpenPopup(NavParams navParams)
        {
            return Open(navParams);
        }

        public override ContentBase Open(NavParams navParams, bool animate = true)
        {
            // The active popup is still closing: it leaves the stack now, or the end of its animation would take this one off.
            if (ActiveView != null && ActiveView == _closingView)
            {
                ContentClosed(true);
            }

            var contentBase = base.Open(navParams, animate);
            if (contentBase == null)
            {
                return null;
            }

            ActivePopupView.Closing -= ActivePopupView_Closing;
            ActivePopupView.Closing += ActivePopupView_Closing;
            ActivePopupView.OpenPopup(navParams, animate);

            return ActivePopupView;
        }

        public void Close(ContentType contentType)
        {
            if (ActiveView != null && ActiveView.ContentType != contentType)
            {
                Debug.LogWarning("Content is NOT active: " + contentType);
                return;
            }
            Close();
        }

        public override void Close()
        {
            if (ActivePopupView != null)
            {
                ActivePopupView.ClosePopup();
            }
        }

        // Popups also close themselves (close button, their own flow): Closing is raised whoever starts it.
        private void ActivePopupView_Closing(ContentType contentType)
        {
            if (ActiveView == null || ActiveView.ContentType != contentType)
            {
                return;
            }

            ActiveView.Closing -= ActivePopupView_Closing;
            _closingView = ActiveView;
            base.Close();
        }

        protected override void ContentClosed(bool isSuccess)
        {
            _closingView = null;
            base.ContentClosed(isSuccess);
        }
    }
}
