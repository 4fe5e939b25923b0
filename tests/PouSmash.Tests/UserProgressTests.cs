/*
 * Builds a user's progress from a JSON payload and checks its star totals per episode and its
 * chakra-opening flags.
 */
using System.IO;
using Assets.Scripts.DTOs;
using Assets.Scripts.DTOs.UserDatas;
using LitJson;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PouSmash.Tests
{
    public class UserProgressTests
    {
        public UserProgressTests()
        {
            // Each test instance points player prefs at its own random file in the temp folder, so
            // saved values from one test do not carry into another; the assembly setting above
            // runs tests one at a time.
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "pousmash-tests", Path.GetRandomFileName() + ".json");
        }

        private static UserProgress FromServer(string json)
        {
            // Parses the JSON with LitJson into the DTO, then wraps it in UserProgress.
            return new UserProgress(JsonMapper.ToObject<UserProgressDTO>(new JsonReader(json)));
        }

        [Fact]
        public void StarsAreCountedPerEpisodeAndReachingTheNextEpisodeOpensItsChakra()
        {
            var progress = FromServer(@"{""lastPlayedLevelId"":41,""lastPlayedEpisodeId"":2,""maxAchievedLevelId"":40,
                ""maxAchievedTutorialStep"":5,""achievementsProgress"":[],""survivalProgress"":[],
                ""levelStarCounts"":[{""levelId"":1,""levelStarCount"":3},{""levelId"":40,""levelStarCount"":2},
                                     {""levelId"":41,""levelStarCount"":1}]}");

            // Levels 1 and 40 count for the first episode, 3 + 2 = 5, and level 41 counts for the
            // second with 1.
            Assert.Equal(5, progress.GetStarCountInEpisode(EpisodeTypes.Episode1));
            Assert.Equal(1, progress.GetStarCountInEpisode(EpisodeTypes.Episode2));
            // With a level of episode 2 played, its chakra counts as newly opened, while episode 3
            // has no played level.
            Assert.True(progress.GetChakraNewlyOpened(EpisodeTypes.Episode2));
            Assert.False(progress.GetChakraNewlyOpened(EpisodeTypes.Episode3));
        }
    }
}
