/*
 * Renders one leaderboard row from a LeaderboardUserDTO. The rank, user name and dot-formatted
 * score are written as text. Ranks 1 to 3 get their own circle and row sprites, and all other
 * ranks get the normal ones. When the row's name matches the local user's name, ranks below the
 * podium switch to the current-user sprites and the rank and name take UserTextColor; every other
 * row is set back to white explicitly.
 */
using System;
using Assets.Scripts.DTOs;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class LeaderboardItemView : MonoBehaviour
    {
        public Text RankText;

        public Image RankBackgroundImage;

        /// <summary>
        /// Sprites looked up by rank category. Both dictionaries need an entry for every RankType
        /// used in SetItemVariables.
        /// </summary>
        [SerializeField]
        public RankObjectDictionary RankbackgroundSprites = new RankObjectDictionary();

        [SerializeField]
        public RankObjectDictionary RankCircleSprites = new RankObjectDictionary();

        public Text UserNameText;

        public Text UserScoreText;

        public Image UserInfoBackgroundImage;

        [Serializable]
        public class RankObjectDictionary : SerializableDictionary<RankType, Sprite>
        {
            // This class is needed so Unity can properly deserialize the
            // Dictionary<RankType, Sprite>
        }

        public Color UserTextColor = Color.red;

        public void SetItemVariables(LeaderboardUserDTO leaderboardUserDto)
        {
            // Example: rank 12 is shown as "12.".
            RankText.text = leaderboardUserDto.rank + ".";

            UserNameText.text = leaderboardUserDto.userName;
            UserScoreText.text = Helpers.Utils.StringUtils.ConvertToDottedNumber(leaderboardUserDto.score);

            switch (leaderboardUserDto.rank)
            {
                case 1:
                    RankBackgroundImage.sprite = RankCircleSprites[RankType.FirstSeat];
                    UserInfoBackgroundImage.sprite = RankbackgroundSprites[RankType.FirstSeat];

                    break;
                case 2:
                    RankBackgroundImage.sprite = RankCircleSprites[RankType.SecondSeat];
                    UserInfoBackgroundImage.sprite = RankbackgroundSprites[RankType.SecondSeat];

                    break;
                case 3:
                    RankBackgroundImage.sprite = RankCircleSprites[RankType.ThirdSeat];
                    UserInfoBackgroundImage.sprite = RankbackgroundSprites[RankType.ThirdSeat];

                    break;
                default:
                    RankBackgroundImage.sprite = RankCircleSprites[RankType.NormalUser];
                    UserInfoBackgroundImage.sprite = RankbackgroundSprites[RankType.NormalUser];

                    break;
            }

            // The local user is recognized by comparing user names. A local user in the top three
            // keeps the podium sprites and only gets the text color.
            if (PouSmash.Instance.UserData.UserName == leaderboardUserDto.userName &&
                leaderboardUserDto.rank > 3)
            {
                RankBackgroundImage.sprite = RankCircleSprites[RankType.CurrentUser];
                UserInfoBackgroundImage.sprite = RankbackgroundSprites[RankType.CurrentUser];
            }

            if (PouSmash.Instance.UserData.UserName == leaderboardUserDto.userName)
            {
                RankText.color = UserTextColor;
                UserNameText.color = UserTextColor;
            }
            else
            {
                RankText.color = Color.white;
                UserNameText.color = Color.white;
            }
        }
    }
}
