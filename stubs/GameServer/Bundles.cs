// Stand-in for PouSmash's game server: the asset bundles, answered as the list of asset names the game loads from each.

using System.Linq;
using PouSmashLibrary.Data.Helpers.Enums;

namespace GameServer
{
    public static class Bundles
    {
        // {AssetBundleBaseUrl}/{platform}/{name}/{version}/{name} (AssetBundleController.UriCreator); the name is the last part.
        public const string PathPrefix = "/assetbundles/";

        public const int BackgroundsPerEpisode = 8;
        public const int BonusBackgroundsPerEpisode = 6;

        static readonly string[] BossPrefabs = { "Ani", "Sanshee", "StoneBoss" };

        public static object Answer(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            string[] assets = Assets(name) ?? throw new ApiError(ErrorCodes.MissingParameter, 404);
            return new { name, assets };
        }

        // Enemy bundles hold the prefabs under their EnemyType names (boss bundles under the boss prefab's name), the
        // "_short" bundles the same with "_ShortAnim" appended; background bundles hold sprites; "essentials" the audio prefab.
        static string[] Assets(string name)
        {
            if (name == "essentials")
            {
                return new[] { "Essentials" };
            }
            bool isShort = name.EndsWith("_short");
            string bundle = isShort ? name.Substring(0, name.Length - "_short".Length) : name;
            int episode;
            if (!bundle.StartsWith("episode") || bundle.Length < 8 || !int.TryParse(bundle.Substring(7, 1), out episode) ||
                episode < 1 || episode > GameConfig.EpisodeCount)
            {
                return null;
            }
            string kind = bundle.Substring(8);
            string suffix = isShort ? "_ShortAnim" : "";
            switch (kind)
            {
                case "enemytextures":
                    return GameConfig.EpisodeEnemies(episode).Where(type => !IsBoss(type)).Select(type => type + suffix).ToArray();
                case "bosstextures":
                    return new[] { BossPrefabs[episode - 1] + suffix };
                case "levelbackgroundtextures" when !isShort:
                    return Enumerable.Range(1, BackgroundsPerEpisode).Select(i => "Episode" + episode + "Background" + i.ToString("00")).ToArray();
                case "bonuslevelbackgroundtextures" when !isShort:
                    return Enumerable.Range(1, BonusBackgroundsPerEpisode).Select(i => "Episode" + episode + "BonusBackground" + i.ToString("00")).ToArray();
                case "videos" when !isShort:
                    return new[] { "PrepareForBoss", "AfterBoss", "BeforeBonus", "AfterBonus" }.Select(video => "Episode" + episode + video).ToArray();
                case "audio" when !isShort:
                    return new[] { "Episode" + episode + "Music" };
                default:
                    return null;
            }
        }

        static bool IsBoss(EnemyType type)
        {
            return type == EnemyType.Ani || type == EnemyType.Jackuu || type == EnemyType.StoneBoss;
        }
    }
}
