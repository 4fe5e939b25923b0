/*
 * Kill achievement narrowed to an enemy weapon type from its DTO. The unlock target remains
 * KillAchievement's Amount, because nothing is overridden here.
 */
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.DTOs
{
    public class WeaponKillAchievement : KillAchievement
    {
        public EnemyWeaponTypes EnemyWeaponType { get; set; }

        public WeaponKillAchievement(WeaponKillAchievementDTO weaponKillAchievementDto) : base(weaponKillAchievementDto)
        {
            EnemyWeaponType = weaponKillAchievementDto.enemyWeaponType;
        }
    }

    public class WeaponKillAchievementDTO : KillAchievementDTO
    {
        public EnemyWeaponTypes enemyWeaponType { get; set; }
    }
}
