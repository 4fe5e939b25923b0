/*
 * EpisodeShieldsDTO and EpisodeShieldDTO mirror an episode's shield list as it is received;
 * EpisodeShields copies that list into EpisodeShield objects keyed by shield type, each with its
 * cost and a ShieldStat that holds its health.
 */
using System.Collections.Generic;

namespace Assets.Scripts.DTOs.ShieldData
{
    // The shields an episode sells
    public class EpisodeShieldsDTO
    {
        public int episodeId { get; set; }
        public EpisodeShieldDTO[] shields { get; set; }
    }

    public class EpisodeShieldDTO
    {
        public int shieldType { get; set; }
        public int cost { get; set; }
        public int health { get; set; }
    }

    public class EpisodeShields
    {
        public Dictionary<int, EpisodeShield> EpisodeShieldsDictionary = new Dictionary<int, EpisodeShield>(); // by shield type

        public EpisodeShields(EpisodeShieldsDTO episodeShieldsDto)
        {
            foreach (var shield in episodeShieldsDto.shields)
            {
                // This uses indexer assignment, not Add, so a shield type listed twice keeps its
                // last entry: types 1, 2, 1 leave two keys, and key 1 holds the third item.
                EpisodeShieldsDictionary[shield.shieldType] = new EpisodeShield
                {
                    Cost = shield.cost,
                    Stat = new ShieldStat { Health = shield.health }
                };
            }
        }
    }

    public class EpisodeShield
    {
        public int Cost;
        public ShieldStat Stat;
    }

    public class ShieldStat
    {
        public int Health;
    }
}
