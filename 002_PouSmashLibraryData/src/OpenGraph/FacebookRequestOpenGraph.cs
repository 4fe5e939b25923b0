/*
 * Carries a request's name and description as settable string properties.
 */
namespace PouSmashLibrary.Data.OpenGraph
{
    public class FacebookRequestOpenGraph
    {
        private OpenGraphObjectInfo Object;

        public string RequestName { get; set; } 

        public string RequestDesc { get; set; } 
    }
}
