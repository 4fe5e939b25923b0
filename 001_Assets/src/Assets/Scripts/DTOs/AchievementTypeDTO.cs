/*
 * Serializable holder carrying a single achievement type value.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{ 
    [System.Serializable]
    public class AchievementTypeDTO
    {
        public AchievementTypes achievementType { get; set; }
    }
}
