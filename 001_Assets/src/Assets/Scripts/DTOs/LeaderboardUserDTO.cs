/*
 * One leaderboard row: a user's rank, name and score.
 */
namespace Assets.Scripts.DTOs
{
    public class LeaderboardUserDTO
    {
        public int rank { get; set; }
        public string userName { get; set; }
        public int score { get; set; }
    }
}
