namespace Assets.Scripts
{
    public enum AdTypes : byte
    {
        Interstitials,
        RewardedVideo
    }

    public enum MediationTypes : byte
    {
        Chartboost,
        UnityAds
    }

    // Unity Ads placement ids, used by name
    public enum UnityAdsPlacements : byte
    {
        video,
        rewardedVideo
    }
}
