namespace Assets.Scripts.DTOs.UserDatas
{
    // The answer to every call that changes the user's chi energy
    public class UseEnergyDTO
    {
        public UserCurrency userCurrency { get; set; }
    }
}
