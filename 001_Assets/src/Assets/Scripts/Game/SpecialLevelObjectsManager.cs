/*
 * Listens to the level start and boss spawn events while enabled. On each level start the forming
 * sprite is shown only when the level id is 120, and it is hidden again as soon as a spawned boss
 * is a StoneBossBossBehaviour.
 */
using Assets.Scripts.Game.CharacterBehaviours.Bosses;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Manager;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// Scene objects that belong to particular levels: the stone the last boss forms from, shown on its level until it forms.
    /// </summary>
    public class SpecialLevelObjectsManager : MonoBehaviour
    {
        public const int StoneBossLevelId = 120;

        public SpriteRenderer StoneBossInitialFormingSpriteObject;

        private void OnEnable()
        {
            LevelController.LevelStarted += LevelController_LevelStarted;
            WaveManager.BossInstantiated += WaveManager_BossInstantiated;
        }

        /// <summary>
        /// These events are static, so unsubscribing here stops them from calling this object after
        /// it is disabled or destroyed.
        /// </summary>
        private void OnDisable()
        {
            LevelController.LevelStarted -= LevelController_LevelStarted;
            WaveManager.BossInstantiated -= WaveManager_BossInstantiated;
        }

        private void LevelController_LevelStarted(EpisodeTypes episodeType, int levelId)
        {
            StoneBossInitialFormingSpriteObject.gameObject.SetActive(levelId == StoneBossLevelId);
        }

        private void WaveManager_BossInstantiated(StandardBossBehaviour boss)
        {
            if (boss is StoneBossBossBehaviour)
            {
                StoneBossInitialFormingSpriteObject.gameObject.SetActive(false);
            }
        }
    }
}
