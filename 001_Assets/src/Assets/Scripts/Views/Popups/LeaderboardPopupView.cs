/*
 * Open either requests the leaderboard from the server or redraws from the cached list, and the
 * request callback parses the JSON into the cache and then redraws. FillLeaderboardItems reuses
 * item views across opens and creates one only when the list outgrows them.
 */
using System.Collections.Generic;
using Assets.Scripts.DTOs;
using Assets.Scripts.Game.Views;
using Assets.Scripts.Helpers.Requests.Ranking;
using Assets.Scripts.Navigation.Models;
using BestHTTP;
using LitJson;
using UnityEngine;

namespace Assets.Scripts.Views.Popups
{
    // The survival leaderboard. It is fetched again when asked to (a new record) or when not fetched yet.
    public class LeaderboardPopupView : PopupView
    {
        public GameObject LeaderboardItemPrefab;

        public RectTransform LeaderboardItemsContainer;

        /// <summary>
        /// Null until the first successful response; a failed request leaves the earlier list in
        /// place.
        /// </summary>
        private List<LeaderboardUserDTO> _leaderboardUsers;

        private readonly List<LeaderboardItemView> _leaderboardItems = new List<LeaderboardItemView>();

        protected override void Open(NavParams navParams)
        {
            base.Open(navParams);

            if (((LeaderboardScreenParams)navParams).ShouldUpdateInstantly || _leaderboardUsers == null)
            {
                RankingRequestHelper.GetLeaderboards(OnGetLeaderboardsRequestFinished);
            }
            else
            {
                FillLeaderboardItems();
            }
        }

        private void OnGetLeaderboardsRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            // On failure nothing is redrawn, so whatever the last fill showed stays on screen.
            if (response == null || response.StatusCode != 200)
            {
                Debug.LogError("OnGetLeaderboardsRequestFinished FAILED !!!!!");
                return;
            }

            _leaderboardUsers = JsonMapper.ToObject<List<LeaderboardUserDTO>>(new JsonReader(response.DataAsText));
            FillLeaderboardItems();
        }

        private void FillLeaderboardItems()
        {
            for (int i = 0; i < _leaderboardUsers.Count; i++)
            {
                // Views grow one at a time as i reaches the end: with 3 views and 5 users, the
                // views for indices 3 and 4 are instantiated.
                if (i == _leaderboardItems.Count)
                {
                    _leaderboardItems.Add(Instantiate(LeaderboardItemPrefab, LeaderboardItemsContainer).GetComponent<LeaderboardItemView>());
                }

                _leaderboardItems[i].gameObject.SetActive(true);
                _leaderboardItems[i].SetItemVariables(_leaderboardUsers[i]);
            }

            // Surplus views are hidden, not destroyed: with 5 views and 2 users, views 2 to 4 are
            // deactivated.
            for (int i = _leaderboardUsers.Count; i < _leaderboardItems.Count; i++)
            {
                _leaderboardItems[i].gameObject.SetActive(false);
            }
        }
    }
}
