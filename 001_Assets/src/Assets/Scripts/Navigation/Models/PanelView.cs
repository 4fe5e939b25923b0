namespace Assets.Scripts.Navigation.Models
{
    public class PanelView : ContentBase
    {
        public void OpenPanel(NavParams navParams)
        {
            Open(navParams);
        }

        public void ClosePanel()
        {
            Close();
        }
    }
}
