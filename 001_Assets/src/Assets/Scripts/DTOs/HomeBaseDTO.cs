/*
 * Describes the home base with one stat entry per level; DeserializeHomeBaseStats turns the stats
 * array into a lookup by level.
 */
using System.Collections.Generic;

namespace Assets.Scripts.DTOs
{
    public class HomeBaseDTO
    {
        public string homeBaseName { get; set; }
        public string homeBaseDesc { get; set; }
        public HomeBaseStatDTO[] stats { get; set; }

        public Dictionary<byte, HomeBaseStatDTO> DeserializeHomeBaseStats()
        {
            var dict = new Dictionary<byte, HomeBaseStatDTO>();
            // A null stats array throws here, and Dictionary.Add throws when a level is listed
            // twice.
            for (int i = 0; i < stats.Length; ++i)
            {
                dict.Add(stats[i].level, stats[i]);
            }
            return dict;
        }
    }

    // The home base (aura) at one level
    public class HomeBaseStatDTO
    {
        public byte level { get; set; }
        public int health { get; set; }
        public int cost { get; set; }
    }
}
