/*
 * UserShieldsDto and ShieldDTO mirror the owned shield as it is received; UserShields wraps it in
 * a Shield that copies the type and the remaining health.
 */
namespace Assets.Scripts.DTOs.ShieldData
{
    // The shield the user owns in an episode
    public class UserShieldsDto
    {
        public int episodeId { get; set; }
        public ShieldDTO shield { get; set; }
    }

    public class ShieldDTO
    {
        public int shieldType { get; set; }
        public int remainingHealth { get; set; }
    }

    public class UserShields
    {
        public Shield Shield;

        public UserShields(UserShieldsDto userShieldsDto)
        {
            Shield = new Shield(userShieldsDto.shield);
        }
    }

    public class Shield
    {
        public int ShieldType;
        /// <summary>
        /// Settable, unlike the copied type, so the remaining health can change after construction
        /// without touching the DTO.
        /// </summary>
        public int RemainingHealth { get; set; }

        public Shield(ShieldDTO shieldDto)
        {
            ShieldType = shieldDto.shieldType;
            RemainingHealth = shieldDto.remainingHealth;
        }
    }
}
