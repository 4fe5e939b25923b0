/*
 * Drives the single bonus-level pin on the map for the current episode. When enabled, it sets the
 * pin's id to 500 plus the episode's integer value and moves the pin to a fixed local position for
 * that id. It unlocks the pin once the player's highest completed level reaches a threshold for
 * that episode. A click is accepted once per enable: it raises the static LoadLevelStarted event,
 * builds a LevelDTO from the episode's bonus data and hands it to the level controller to open.
 * OnDisable clears the click guard so the pin works again after it is shown again.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.DTOs;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class BonusLevelItemView : MonoBehaviour
    {
        public Button PinButton;

        private PouSmash _pouSmash;

        public static Action LoadLevelStarted;

        public int LevelId;

        public Text LevelText;

        public GameObject Visuals;

        public GameObject IlluminateEffect;

        public GameObject ActiveImage;

        public GameObject SuccessImage;

        public GameObject LevelItemEffect;

        public GameObject DisableImage;

        private LevelDTO _level;

        private bool _isClicked;

        /// <summary>
        /// Local pin positions keyed by bonus level id. An id that is not listed leaves the pin
        /// where the scene placed it.
        /// </summary>
        private Dictionary<int, Vector2> BonusLevelPinLocationDictionary = new Dictionary<int, Vector2>()
        {
            { 501, new Vector2(41, 384) },
            { 502, new Vector2(-199, 166) },
            { 503, new Vector2(-67, 77) }
        };

        /// <summary>
        /// Lazy accessor that falls back to PouSmash.Instance and caches it if the field is still
        /// empty.
        /// </summary>
        private PouSmash PouSmash => _pouSmash ?? (_pouSmash = PouSmash.Instance);

        private void Awake()
        {
            transform.name = $"LevelItem_Bonus";

            _pouSmash = PouSmash.Instance;
        }

        private void OnEnable()
        {
            // Example: an episode whose integer value is 2 gives id 502, which picks the second
            // entry of the position table.
            LevelId = 500 + (int)_pouSmash.EpisodeController.CurrentEpisode;
            SetBonusLevelPinLocation(LevelId);

            // Thresholds are compared against MaxAchievedLevelId: 25 for FirstChakra and 65 for
            // SecondChakra, and reaching exactly the threshold unlocks the pin. Any other episode
            // logs an error and hides the pin entirely.
            switch (_pouSmash.EpisodeController.CurrentEpisode)
            {
                case EpisodeTypes.FirstChakra:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 25)
                    {
                        SetVisualsAndInteractibility(true);
                    }
                    else
                    {
                        SetVisualsAndInteractibility(false);
                    }
                    break;

                case EpisodeTypes.SecondChakra:
                    if (_pouSmash.UserData.UserProgress.MaxAchievedLevelId >= 65)
                    {
                        SetVisualsAndInteractibility(true);
                    }
                    else
                    {
                        SetVisualsAndInteractibility(false);
                    }
                    break;
                default:
                    Debug.LogError("Error initializing bonus level pin!");
                    SetVisualsAndInteractibility(false, true);
                    break;
            }
        }

        private void OnDisable()
        {
            _isClicked = false;
        }

        public void OnLevelItemClick()
        {
            // Guards against repeated taps starting several loads. The guard is reset only in
            // OnDisable.
            if (_isClicked)
                return;

            _isClicked = true;
            LoadLevel(LevelId);
        }

        public void LoadLevel(int levelId)
        {
            FireLoadLevelStarted();

            // BonusLevels is indexed by the episode's integer value, so the current episode must
            // have an entry there.
            var bonusLevelData = PouSmash.BonusLevels[(int)_pouSmash.EpisodeController.CurrentEpisode];
            // The id is built as text and then converted; for example, episode value 3 gives the
            // string "503", which becomes 503.
            var levelIdString = $"50{(int)_pouSmash.EpisodeController.CurrentEpisode}";

            var level = new LevelDTO
            {
                coefficients = bonusLevelData.coefficients,
                desc = "Bonus Level",
                id = Convert.ToInt32(levelIdString),
                name = "Bonus Level",
                waves = bonusLevelData.waves
            };

            // The constructed DTO becomes the controller's current level before OpenLevel is
            // called with false.
            PouSmash.LevelController.CurrentLevel = level;
            PouSmash.LevelController.OpenLevel(false);
        }

        private void SetBonusLevelPinLocation(int levelId)
        {
            Vector2 location;
            if (BonusLevelPinLocationDictionary.TryGetValue(levelId, out location))
                gameObject.transform.localPosition = location;
        }

        /// <summary>
        /// When enabled, visuals and the active image are shown, the button is interactable and the
        /// disabled image is hidden. When disabled, the button is off and the active image is
        /// hidden; visuals and the disabled image stay visible unless hideCompletely is true, which
        /// hides them as well.
        /// </summary>
        private void SetVisualsAndInteractibility(bool enable = true, bool hideCompletely = false)
        {
            if (enable)
            {
                Visuals.SetActive(true);
                PinButton.interactable = true;
                ActiveImage.SetActive(true);
                DisableImage.SetActive(false);
                return;
            }
            else
            {
                Visuals.SetActive(!hideCompletely);
                PinButton.interactable = false;
                ActiveImage.SetActive(false);
                DisableImage.SetActive(!hideCompletely);
                return;
            }
        }

        /// <summary>
        /// Invokes the static delegate only when something has subscribed to it.
        /// </summary>
        private void FireLoadLevelStarted()
        {
            if (LoadLevelStarted != null)
                LoadLevelStarted();
        }
    }
}
