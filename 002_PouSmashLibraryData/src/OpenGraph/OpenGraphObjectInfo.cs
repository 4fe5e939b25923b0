/*
 * Pairs an action type and an associated object as get-only properties, assignable only in a
 * constructor.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace PouSmashLibrary.Data.OpenGraph
{
    public class OpenGraphObjectInfo
    {
        public FacebookActionTypes FacebookActionType { get; }

        public FacebookAssociatedObjects FacebookAssociatedObject { get; }
    }
}
