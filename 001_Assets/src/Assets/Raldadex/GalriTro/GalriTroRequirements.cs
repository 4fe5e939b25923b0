using Assets.Scripts;

namespace Assets.Raldadex.GalriTro
{
    // When the game may show an ad: once the player has got past the first levels, and then only every
    // LevelFrequency-th level played in a session.
    public class GalriTroRequirements
    {
        public readonly int MinLevelRequirement;
        public readonly int LevelFrequency;

        public GalriTroRequirements(int minLevelRequirement, int levelFrequency)
        {
            MinLevelRequirement = minLevelRequirement;
            LevelFrequency = levelFrequency;
        }

        public bool CheckAdRequirements(AdTypes adType, int maxAchievedLevelId, int levelPlayedInCurrentSession)
        {
            return maxAchievedLevelId >= MinLevelRequirement && LevelFrequency > 0
                && levelPlayedInCurrentSession > 0 && levelPlayedInCurrentSession % LevelFrequency == 0;
        }
    }
}
