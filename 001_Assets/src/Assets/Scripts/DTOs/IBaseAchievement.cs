namespace Assets.Scripts.DTOs
{
    public interface IBaseAchievement
    {
        string AchievementId { get; }
        bool IsUnlocked();
    }

    // Ids of the achievement on Google Play Games / Game Center
    public interface IGPGCAchievement
    {
        string GameCenterId { get; }
        string GooglePlayGameServiceId { get; }
    }
}
