// Replacement for SRF's (StompyRobot) extension methods on GameObject and Transform.
using UnityEngine;

namespace SRF
{
    public static class SRFGameObjectExtensions
    {
        public static void RemoveComponentIfExists<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component != null)
                Object.Destroy(component);
        }
    }

    public static class SRFTransformExtensions
    {
        public static void DestroyChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
                Object.Destroy(transform.GetChild(i).gameObject);
        }
    }
}
