/*
 * Builds the social platform by attaching a Google Play Games platform component to a new
 * GameObject named PouSocialPlatform; Create does not consult GetPlatform, which returns PlayStore
 * in every case.
 */
using UnityEngine;
using Enums = PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Achievements.SocialPlatformFactory
{
    public class PouSocialPlatformFactory : MonoBehaviour
    {
        public static PouSocialPlatform Create()
        {
            return new GameObject("PouSocialPlatform").AddComponent<PouGooglePlayGamesPlatform>();
        }

        private static Enums.PlatformTypes GetPlatform()
        {
            return Enums.PlatformTypes.PlayStore;
        }
    }
}
