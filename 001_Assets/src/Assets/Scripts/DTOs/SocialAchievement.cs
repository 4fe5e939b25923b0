/*
 * Achievement keyed to a social platform and interaction type copied from its DTO. It keeps the
 * base target of 1, so CurrentProgress of 1 unlocks it.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class SocialAchievement : BaseAchievement
    {
        public SocialPlatformTypes SocialPlatformType { get; set; }
        public InteractionTypes InteractionType { get; set; }

        public SocialAchievement(SocialAchievementDTO socialAchievementDto) : base(socialAchievementDto)
        {
            SocialPlatformType = socialAchievementDto.socialPlatformType;
            InteractionType = socialAchievementDto.interactionType; 
        }

        /// <summary>
        /// Gives the same result as not overriding: it returns the base target of 1.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return base.GetRequiredProgressValue();
        }
    }

    public class SocialAchievementDTO : BaseAchievementDTO
    {
        public SocialPlatformTypes socialPlatformType { get; set; }
        public InteractionTypes interactionType { get; set; }
    }
}
