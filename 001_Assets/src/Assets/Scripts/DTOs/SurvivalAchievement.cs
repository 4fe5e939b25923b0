/*
 * Achievement carrying a wave number, survival time and kill amount copied from its DTO.
 */
namespace Assets.Scripts.DTOs
{
    public class SurvivalAchievement : BaseAchievement
    {
        public int WaveNumber { get; set; }
        public int SurvivalTime { get; set; }
        public int KillAmount { get; set; }

        public SurvivalAchievement(SurvivalAchievementDTO survivalAchievementDto) : base(survivalAchievementDto)
        {
            WaveNumber = survivalAchievementDto.waveNumber;
            SurvivalTime = survivalAchievementDto.survivalTime;
            KillAmount = survivalAchievementDto.killAmount;
        }

        /// <summary>
        /// None of the three survival values feeds the target. It stays at the base value of 1, so
        /// CurrentProgress of 1 unlocks it whatever WaveNumber or KillAmount hold.
        /// </summary>
        public override int GetRequiredProgressValue()
        {
            return base.GetRequiredProgressValue();
        }
    }

    public class SurvivalAchievementDTO : BaseAchievementDTO
    {
        public int waveNumber { get; set; }
        public int survivalTime { get; set; }
        public int killAmount { get; set; }
    }
}
