using System;
using System.Collections.Generic;
using System.IO;
using PouSmashLibrary.Data.Helpers;
using Enums = PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts
{
    public static class PousmashUtil
    {
        private static float _aspectRatio = 0;

        public static float AspectRatio
        {
            get
            {
                if (_aspectRatio <= 0)
                {
                    _aspectRatio = ((float)Screen.width / (float)Screen.height);
                }

                return _aspectRatio;
            }
        }

        public static TimeSpan Difference;

        public static DateTime PouSmashDateTimeNow
        {
            get
            {
                return DateTime.Now.Subtract(Difference);
            }
        }

        public static string CreateJsonStringFromArray<T>(List<T> list)
        {
            var jsonString = "[";
            foreach (var item in list)
            {
                jsonString += (item) + ",";
            }
            jsonString = (list.Count > 0 ? jsonString.Remove(jsonString.Length - 1, 1) : jsonString) + "]";

            return jsonString;
        }

        public static string CreateJsonStringFromArrayWithBackSlashes<T>(List<T> list)
        {
            var jsonString = "[";
            foreach (var item in list)
            {
                jsonString += ("\"" + (item) + "\"" + ",");
            }
            jsonString = (list.Count > 0 ? jsonString.Remove(jsonString.Length - 1, 1) : jsonString) + "]";

            return jsonString;
        }

        public static bool IsEndOfEpisode(int levelId)
        {
            return levelId % 40 == 0;
        }

        public static bool IsEndOfGame(int levelId)
        {
            return levelId % 120 == 0;
        }

        public static Enums.EpisodeTypes GetMaxReachedEpisode(this int maxReachedLevelID)
        {
            if (maxReachedLevelID == 0)
                return Enums.EpisodeTypes.Episode1;

            if (maxReachedLevelID == 120)
                return Enums.EpisodeTypes.Episode3;

            return (Enums.EpisodeTypes) ((maxReachedLevelID/40)+ 1);
        }

        public static string GetEpisodeBossName(Enums.EpisodeTypes episodeType)
        {
            string bossName;
            switch (episodeType)
            {
                case Enums.EpisodeTypes.Episode1:
                    bossName = "Ani";
                    break;
                case Enums.EpisodeTypes.Episode2:
                    bossName = "Sanshee";
                    break;
                case Enums.EpisodeTypes.Episode3:
                    bossName = "StoneBoss";
                    break;
                case Enums.EpisodeTypes.Episode4:
                    bossName = "Mathilda";
                    break;
                default:
                    Debug.LogError("No Boss Exist of that episode!!!");
                    bossName = string.Empty;
                    break;
            }


            return bossName;
        }

        public static bool IsBossAppearingOnLevel(int levelID)
        {
            return levelID % 10 == 0;
        }

		//at the moment rewards are each 5 levels
		public static bool IsBonusRewardAvailableAfterLevel(int levelID)
		{
			return levelID%5 == 0;
		}

        public static bool IsConnectedToInternet()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.LogError("There is NO Internet Connection!!!");
                return false;
            }

            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || Application.internetReachability ==
            NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                Debug.Log("There is Internet Connection!!!");
                return true;
            }

            return false;
        }

        public static void RestartApp()
        {
            string[] extensions = { "exe", "x86", "x86_64", "app" };
            string filename = Application.dataPath + "/..";
            string[] files = Directory.GetFiles(filename);

            foreach (string f in files)
                foreach (string extension in extensions)
                    if (f.ToLower().EndsWith("." + extension))
                    {
                        System.Diagnostics.Process.Start(f);
                        Application.Quit();
                        return;
                }
        }

        public static Uri GetStoreUrl()
        {
#if UNITY_ANDROID
            return new Uri("https://play.google.com/store/apps/details?id=com.raldadex.pousmash");
#else
            return null;
#endif
        }

        public static Enums.PlatformTypes GetPlatform()
        {
#if UNITY_ANDROID
            return Enums.PlatformTypes.Android;
#elif UNITY_IOS
            return Enums.PlatformTypes.Ios;
#else
            Debug.LogError("Wrong platform for the app");
            return Enums.PlatformTypes.Undefined;
#endif
        }
    }

}
