/*
 * The user's currency, which holds only the chi energy count.
 */
namespace Assets.Scripts.DTOs
{
    public class UserCurrency
    {
        public int chiEnergy { get; set; }
    }
}
