using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs.ConfigData
{
    // What continuing a lost level costs in an episode, one entry per continue
    public class PayAndContinueDTO
    {
        public EpisodeTypes episodeId { get; set; }
        public ContinueCostDTO[] costs { get; set; }
    }

    public class RewardedVideoAmountDTO
    {
        public EpisodeTypes episodeId { get; set; }
        public int amount { get; set; }
    }
}
