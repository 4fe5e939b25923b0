using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Assets.Plugins.Raldadex
{
    public static class JsonExtensions
    {
        // Every token below this one, depth first, in document order.
        public static IEnumerable<JToken> AllChildren(this JContainer container)
        {
            return container.Descendants();
        }
    }
}
