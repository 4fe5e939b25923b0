/*
 * Builds on ContentManagerBase so that each open or close also calls the panel's own OpenPanel or
 * ClosePanel and reports completion at once. ChangePanel opens the new panel directly when nothing
 * is active; otherwise it opens it through CloseAndDo after closing the active one.
 */
using Assets.Scripts.Navigation.Models;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Navigation
{
    // Shows one full-screen panel at a time; panels have no opening or closing animation.
    public class PanelManager : ContentManagerBase
    {
        public PanelView ActivePanelView
        {
            get { return (PanelView)ActiveView; }
        }

        public ContentBase Open(ContentType contentType)
        {
            return Open(new NavParams(contentType));
        }

        public void ChangePanel(ContentType contentType)
        {
            if (ActiveView == null)
            {
                Open(contentType);
                return;
            }
            CloseAndDo(() => Open(contentType));
        }

        public override ContentBase Open(NavParams navParams, bool animate = true)
        {
            var contentBase = base.Open(navParams, animate);
            // When the base opens nothing, null is passed on and no panel is told to open.
            if (contentBase == null)
            {
                return null;
            }

            ActivePanelView.OpenPanel(navParams);
            ContentOpened();

            return contentBase;
        }

        public override void Close()
        {
            if (ActivePanelView == null)
            {
                return;
            }

            base.Close();
            ActivePanelView.ClosePanel();
            ContentClosed(true);
        }
    }
}
