/*
 * Shows, hides and arranges the in-game HUD for the current game type. ArrangeInGameUiObjects
 * switches the pause, play, spell and skill controls between spell selection and play, and it
 * shows or hides the wave elements for Dungeon versus Survival. ShowInGameUiObjects activates the
 * HUD, sets the chakra icon and level text, and chooses between the shield bar and the base health
 * bar. While enabled, the class listens to static events: a completed level hides the pause
 * button, and in Survival each enemy death refreshes the score text. Most work goes through the
 * PouSmash.Instance singleton and the static GamePanelView.CurrentGameType.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Game.CharacterBehaviours;
using Assets.Scripts.Game.Controllers;
using PouSmashLibrary.Data;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game
{
    public class InGameUiObejcts : MonoBehaviour
    {
        public GameObject SpellSlot1;
        public GameObject SpellSlot2;
        public GameObject SkillSlot;
        public GameObject PlayButton;
        public GameObject PauseButton;
        public Image ChakraImage;
        public Text LevelText;
        public GameObject SurvivalHighScorePanel;
        public Text SurvivalHighScoreText;
        public Image WaveBar;
        public Image RangeTexture;
        public Image LidBackground;
        public Image WaveImageBackground;

        [SerializeField]
        public List<SpellRangeTextureLocations> RangeTexturesList = new List<SpellRangeTextureLocations>();

        /// <summary>
        /// Serializable, so Unity stores and shows the entries of RangeTexturesList in the
        /// inspector. Each entry pairs a spell type with a list of Y positions.
        /// </summary>
        [Serializable]
        public class SpellRangeTextureLocations
        {
            public PlayerSpellTypes SpellType;
            public List<float> YPositions;
        }

        #region Unity Callbacks

        /// <summary>
        /// Both events are static, so every subscription is paired with a removal in OnDisable.
        /// Without it, a disabled or destroyed HUD would keep receiving callbacks.
        /// </summary>
        public void OnEnable()
        {
            LevelController.LevelCompleted += LevelCompleted;
            BaseEnemyBehaviour.EnemyDeathStarted += EnemyDeathStarted;
        }

        public void OnDisable()
        {
            LevelController.LevelCompleted -= LevelCompleted;
            BaseEnemyBehaviour.EnemyDeathStarted -= EnemyDeathStarted;
        }

        #endregion Unity Callbacks

        /// <summary>
        /// The parameters only satisfy the event's delegate signature. The handler just hides the
        /// pause button once the level ends.
        /// </summary>
        private void LevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId,
            int starCount,
            int earnedReward,
            int remainingHealth, float duration, bool isCivilianSmashed)
        {
            PauseButton.SetActive(false);
        }

        /// <summary>
        /// Clears the kill-streak texts first. isInSpellSelection shows Play and hides Pause and
        /// the skill slot, and play does the reverse. isActive controls both spell slots
        /// independently. Game types other than Dungeon and Survival leave the wave bar,
        /// backgrounds and chakra scale as they were.
        /// </summary>
        public void ArrangeInGameUiObjects(bool isInSpellSelection, bool isActive = true)
        {
            PouSmash.Instance.GamePanelView.TripleKill.gameObject.SetActive(false);
            PouSmash.Instance.GamePanelView.DoubleKillText.gameObject.SetActive(false);

            PauseButton.SetActive(!isInSpellSelection);
            if (GamePanelView.CurrentGameType == GameTypes.Dungeon)
            {
                WaveBar.transform.gameObject.SetActive(true);
                WaveImageBackground.gameObject.SetActive(true);
                LidBackground.gameObject.SetActive(true);
                ChakraImage.transform.localScale = Vector3.one;
            }
            else if (GamePanelView.CurrentGameType == GameTypes.Survival)
            {
                WaveBar.transform.gameObject.SetActive(false);
                WaveImageBackground.gameObject.SetActive(false);
                LidBackground.gameObject.SetActive(false);
                // Scale is set absolutely: 1.5 in Survival and 1 in Dungeon, so switching modes
                // never compounds the enlargement.
                ChakraImage.transform.localScale = Vector3.one * 1.5f;
            }

            SpellSlot1.gameObject.SetActive(isActive);
            SpellSlot2.gameObject.SetActive(isActive);
            PlayButton.gameObject.SetActive(isInSpellSelection);
            SkillSlot.gameObject.SetActive(!isInSpellSelection);
        }

        private void EnemyDeathStarted(StandardEnemyBehaviour standardEnemyBehaviour)
        {
            // Only Survival overwrites LevelText with the score. In Dungeon the level progress set
            // by ShowInGameUiObjects stays.
            if (GamePanelView.CurrentGameType == GameTypes.Survival)
            {
                LevelText.text = PouSmash.Instance.GamePanelView.SurvivalManager.Score.ToString();
            }
        }

        public void ShowInGameUiObjects()
        {
            gameObject.SetActive(true);
            ChakraImage.sprite =
                PouSmash.Instance.GeneralSpriteHandler.GetChakraIconWithId(PouSmash.Instance.EpisodeController
                    .CurrentEpisode);

            if (GamePanelView.CurrentGameType == GameTypes.Dungeon)
            {
                // Level ids above 500 show "-/-". Otherwise the text is "id/total", where total is
                // 40 times the episode's integer value, e.g. level 12 with episode value 2 shows
                // "12/80".
                if (PouSmash.Instance.LevelController.CurrentLevel.id > 500)
                {
                    LevelText.text = "-/-";
                }
                else
                {
                    LevelText.text = string.Format("{0}/{1}",
                        PouSmash.Instance.LevelController.CurrentLevel.id,
                        (40 *
                         (int)PouSmash.Instance.EpisodeController.CurrentEpisode).ToString()
                    );
                }
            }
            else if (GamePanelView.CurrentGameType == GameTypes.Survival)
            {
                // The Survival score text starts at "0" and is later updated by EnemyDeathStarted.
                LevelText.text = "0";
            }

            // The shield bar and the base health bar are mutually exclusive. With a shield, it is
            // initialised, its bar is shown and the base bar is hidden. Otherwise the shield and
            // its bar are hidden and the base bar is shown.
            if (PouSmash.Instance.UserData.DoesUserHaveShield())
            {
                PouSmash.Instance.GamePanelView.ShieldView.InitShield();
                PouSmash.Instance.GamePanelView.ShieldView.ShowShieldHealthBar();
                PouSmash.Instance.CommonUiController.BaseHealthController.HideHealthBar();
            }
            else
            {
                PouSmash.Instance.GamePanelView.ShieldView.HideShield();
                PouSmash.Instance.GamePanelView.ShieldView.HideShieldHealthBar();
                PouSmash.Instance.CommonUiController.BaseHealthController.ShowHealthBar();
            }
        }

        public void HideInGameUiObjects()
        {
            // Deactivating the object triggers OnDisable, which also unsubscribes the level and
            // enemy events.
            gameObject.SetActive(false);
        }

        public void SetWaveBar(int currentWave, int totalWaveCount)
        {
            Debug.LogError("currentWave:: " + currentWave + " totalWaveCount :: " + totalWaveCount);
        }


        public void EnableSurvivalRecordPanel(bool active)
        {
            // The panel and its text are toggled together, so the text object is never left active
            // on its own.
            SurvivalHighScorePanel.SetActive(active);
            SurvivalHighScoreText.gameObject.SetActive(active);
        }
    }
}
