/*
 * Holds client configuration in public fields: three rateUs thresholds and arrays of enemy,
 * episode and level records, which stay null until assigned.
 */
using PouSmashLibrary.Data.Enemy;
using PouSmashLibrary.Data.Episode;
using PouSmashLibrary.Data.Levels;

namespace PouSmashLibrary.Data
{
    public class Config
    {
        #region Config

        public int rateUsLaterAfterDays;

        public int rateUsAfterSessions;

        public EnemyDTO[] enemies;

        public int rateUsAfterWinInARow;

        public EpisodeDTO[] episodes;
        
        public LevelDTO[] levels;

        #endregion
    }
}
