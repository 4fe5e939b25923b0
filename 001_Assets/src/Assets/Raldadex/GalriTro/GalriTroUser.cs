using System;
using System.Collections.Generic;
using Assets.Scripts;

namespace Assets.Raldadex.GalriTro
{
    // What the ad mediation knows about the player in this session: levels played and when each kind of ad was last seen.
    public class GalriTroUser
    {
        public int LevelPlayedInCurrentSession;

        public readonly Dictionary<AdTypes, DateTime> LastAdShownTimes = new Dictionary<AdTypes, DateTime>();

        public void UpdateGalriTroUser(AdTypes adType, DateTime shownTime)
        {
            LastAdShownTimes[adType] = shownTime;
        }

        public void UpdateGalriTroUser(int levelPlayedInCurrentSession)
        {
            LevelPlayedInCurrentSession = levelPlayedInCurrentSession;
        }
    }
}
