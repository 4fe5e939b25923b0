using System;
using BestHTTP;
using PouSmashLibrary.Data.Helpers.Enums;

namespace Assets.Scripts.Helpers.Requests.Ranking
{
    public static class RankingRequestHelper
    {
        // Answers a JSON array of LeaderboardUserDTO (rank, userName, score), best first.
        public static void GetLeaderboards(OnRequestFinishedDelegate actionToInvoke = null)
        {
            var request = new VelleLor(new Uri(ConnectionController.GetLeaderboards), HTTPMethods.Post, actionToInvoke);
            request.SendRequest(GalmeRa.Critical);
        }
    }
}
