/*
 * Triggers managed garbage collection at set points. Awake hooks LevelCompleted to
 * LevelController.LevelCompleted, so each completed level forces a GC.Collect.
 * ReceivedMemoryWarning unloads unused assets and then collects. GarbageCollectionCheck is a
 * coroutine that polls every two seconds while WillGarbageCollectionCheckContinue is true.
 */
using Assets.Scripts.Game.Controllers;
using PouSmashLibrary.Data.Helpers.Enums;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Helpers.Memory
{
    public class MemoryController : MonoBehaviour
    {
        [HideInInspector]
        public bool WillGarbageCollectionCheckContinue;

        private void Awake()
        {
            LevelController.LevelCompleted += LevelCompleted;
        }

        private void Start()
        {

        }

        private void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount,
            int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            System.GC.Collect();
        }

        private IEnumerator GarbageCollectionCheck()
        {
            while (WillGarbageCollectionCheckContinue)
            {
                // Collects only when the wake-up lands on a frame count divisible by 30, e.g.
                // frame 900 but not frame 901.
                if (Time.frameCount % 30 == 0)
                {
                    System.GC.Collect();

                }
                yield return new WaitForSeconds(2f);
            }
        }

        public void ReceivedMemoryWarning(string message)
        {
            Debug.LogWarning("Memory Controller ---> RECEIVED LOW MEMORY WARNING!");
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
}
