/*
 * Adds no state to KillAchievement; its constructor passes the DTO straight to the base, so amount
 * and kill type come from there.
 */
namespace Assets.Scripts.DTOs
{
    public class CivilianKillAchievement : KillAchievement
    {
        public CivilianKillAchievement(CivilianKillAchievementDTO civilianKillAchievementDto) : base(civilianKillAchievementDto)
        {
        }
    }

    public class CivilianKillAchievementDTO : KillAchievementDTO
    {
    }
}
