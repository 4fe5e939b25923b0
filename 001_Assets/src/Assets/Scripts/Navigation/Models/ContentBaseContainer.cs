namespace Assets.Scripts.Navigation.Models
{
    // One entry of a content manager's stack: the view and the parameters it was opened with.
    public class ContentBaseContainer
    {
        public ContentBase ContentBase;

        public NavParams ContentParams;

        public ContentBaseContainer(ContentBase contentBase, NavParams contentParams)
        {
            ContentBase = contentBase;
            ContentParams = contentParams;
        }
    }
}
