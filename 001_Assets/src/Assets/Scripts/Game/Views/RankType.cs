/*
 * Rank kinds: the three top places, any other user and the current user.
 */
namespace Assets.Scripts.Game.Views
{
    public enum RankType : byte
    {
        FirstSeat,
        SecondSeat,
        ThirdSeat,
        NormalUser,
        CurrentUser
    }
}
