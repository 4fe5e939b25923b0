/*
 * Kill achievement narrowed to an enemy type copied from its DTO. Its target still comes from
 * KillAchievement's Amount, since no override is added here.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class EnemyKillAchievement : KillAchievement
    {
        public EnemyType EnemyType { get; set; }

        public EnemyKillAchievement(EnemyKillAchievementDTO enemyKillAchievementDto) : base(enemyKillAchievementDto)
        {
            EnemyType = enemyKillAchievementDto.enemyType;
        }
    }

    public class EnemyKillAchievementDTO : KillAchievementDTO
    {
        public EnemyType enemyType { get; set; }
    }
}
