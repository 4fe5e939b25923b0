/*
 * Drives a numbered level pin on the episode map. On enable, it sets the pin's state from the
 * player's highest completed level: the next level is active and the camera focuses on it, earlier
 * levels show success, and later ones are disabled and unclickable. It then lays out 0 to 3 earned
 * stars and registers with the level controller, and it unregisters on disable. Every tenth level
 * gets a boss marker, and every fortieth gets a larger one with the stars raised. A click is
 * accepted once per enable and opens the level from the PouSmash.Levels table;
 * SetLevelPinPlayabilities is virtual so subclasses can replace the state logic.
 */
using System;
using Assets.Scripts.Helpers.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class LevelItemView : MonoBehaviour
    {
        protected CreaButton _creaButton;
        protected PouSmash _pouSmash;

        public static Action LoadLevelStarted;

        public int LevelId;

        public Text LevelText;

        public GameObject IlluminateEffect;

        public Transform StarsPosition;

        /// <summary>
        /// Local offsets and scales for the stars, boss marker and bonus indicator.
        /// SetBossPinProperties picks the boss variants for multiples of 10 and 40.
        /// </summary>
        protected static Vector3 StarsDefaultPosition = new Vector3(0, -13, 0);
        protected static Vector3 StarsBossPosition = new Vector3(0, 7.5f, 0);

        protected static Vector3 BossPinPosition = new Vector3(0, -12, 0);

        protected static Vector3 BossPinBossLevelPosition = new Vector3(0, 24, 0);

        protected static Vector3 BonusRewardDefaultPosition = new Vector3(0, 20.5f, 0);

        public GameObject SuccessStar1;

        public GameObject SuccessStar2;

        public GameObject SuccessStar3;

        public GameObject FailStar1;

        public GameObject FailStar2;

        public GameObject DisabledImage;

        public GameObject ActiveImage;

        public GameObject SuccessImage;

        public GameObject LevelItemEffect;
        protected GameObject BonusRewardIndicator;

        protected static Vector3 BossPinDefaultScale = new Vector3(0.27f, 0.27f, 0.27f);
        protected static Vector3 BossPinLargeScale = new Vector3(0.4f, 0.4f, 0.4f);

        protected GameObject BossPin;

        protected LevelDTO _level;

        protected bool _isClicked;

        /// <summary>
        /// Several methods read _pouSmash directly after first going through this property, which
        /// is what fills the field.
        /// </summary>
        protected PouSmash PouSmash => _pouSmash ?? (_pouSmash = PouSmash.Instance);

        protected void Awake()
        {
            _creaButton = GetComponent<CreaButton>();
            // LevelId must already hold its value when Awake runs, because both the object name
            // and the bonus check use it.
            transform.name = $"LevelItem_{LevelId}";

            // The bonus indicator is created once, only for levels followed by a bonus reward that
            // do not sit at position 25 or 0 in a 40-level cycle. For example, 65 (65 % 40 = 25)
            // and 80 are excluded, while 30 is not excluded by position.
            if (PousmashUtil.IsBonusRewardAvailableAfterLevel(LevelId) && LevelId % 40 != 25 && LevelId % 40 != 0)
            {
                BonusRewardIndicator = Instantiate(PouSmash.EpisodeController.BonusRewardIndicatorObject, transform.position, Quaternion.identity, transform);
                BonusRewardIndicator.transform.localPosition = BonusRewardDefaultPosition;
            }
        }

        protected void OnEnable()
        {
            // Sets the pin state first, then arranges the stars, then registers; registering also
            // writes the level number text.
            SetLevelPinPlayabilities();

            ArrangeStarsOnPin(DetermineStarCountForThisLevel());

            RegisterLevelItem();
        }

        protected void OnDisable()
        {
            // Undoes the registration made in OnEnable and resets the click guard for the next
            // enable.
            PouSmash.LevelController.UnRegisterLevelItemView(this);
            _isClicked = false;
        }

        public void RegisterLevelItem()
        {
            PouSmash.LevelController.RegisterLevelItemView(this);
            SetLevelItemFeatures();
        }

        public void SetLevelItemFeatures()
        {
            LevelText.text = $"{LevelId}";
        }

        public void OnLevelItemClick()
        {
            if (_isClicked)
                return;

            _isClicked = true;
            LoadLevel(LevelId);
        }

        public void LoadLevel(int levelId)
        {
            FireLoadLevelStarted();

            // Levels must contain levelId. The DTO found there becomes the controller's current
            // level before the open call.
            PouSmash.LevelController.CurrentLevel = _pouSmash.Levels[levelId];
            PouSmash.LevelController.OpenLevel(false);
        }

        public int DetermineStarCountForThisLevel()
        {
            // Returns the stored star count for this level, or 0 when there is no entry.
            return PouSmash.UserData.UserProgress.LevelStarCounts.ContainsKey(LevelId) ? PouSmash.UserData.UserProgress.LevelStarCounts[LevelId].LevelStarCount : 0;
        }

        /// <summary>
        /// Missing slots show fail stars: 1 star shows both fail stars, and 2 stars shows only the
        /// second. A count of 0 hides everything, and a count outside 0 to 3 logs an error and
        /// leaves the stars unchanged.
        /// </summary>
        public void ArrangeStarsOnPin(int starCount)
        {
            switch (starCount)
            {
                case 0:
                    SuccessStar1.SetActive(false);
                    SuccessStar2.SetActive(false);
                    SuccessStar3.SetActive(false);

                    FailStar1.SetActive(false);
                    FailStar2.SetActive(false);
                    break;

                case 1:
                    SuccessStar1.SetActive(true);
                    SuccessStar2.SetActive(false);
                    SuccessStar3.SetActive(false);

                    FailStar1.SetActive(true);
                    FailStar2.SetActive(true);
                    break;

                case 2:
                    SuccessStar1.SetActive(true);
                    SuccessStar2.SetActive(true);
                    SuccessStar3.SetActive(false);

                    FailStar1.SetActive(false);
                    FailStar2.SetActive(true);
                    break;

                case 3:
                    SuccessStar1.SetActive(true);
                    SuccessStar2.SetActive(true);
                    SuccessStar3.SetActive(true);

                    FailStar1.SetActive(false);
                    FailStar2.SetActive(false);
                    break;

                default:
                    Debug.LogError("Invalid Star Count Parameter!! Arranging has gone wrong!");
                    break;
            }
        }

        public virtual void SetLevelPinPlayabilities()
        {
            // Stars go back to their default spot each time, because the boss handling may have
            // moved them.
            StarsPosition.localPosition = StarsDefaultPosition;

            // Every multiple of 10 is a boss pin, for example 20 and 40.
            if (LevelId % 10 == 0)
            {
                SetBossPinProperties();
            }

            GetComponent<Button>().enabled = true;

            // The indicator is shown again first and then hidden below only for completed levels.
            if (BonusRewardIndicator != null)
                BonusRewardIndicator.SetActive(true);

            // All state images are cleared here; the branches below cover every LevelId, so
            // exactly one of them turns the right images back on.
            IlluminateEffect.SetActive(false);
            LevelItemEffect.SetActive(false);
            ActiveImage.SetActive(false);
            DisabledImage.SetActive(false);
            SuccessImage.SetActive(false);

            // Example with MaxAchievedLevelId 14: level 15 is the active pin and the camera
            // focuses on it, levels up to 14 show success, and levels 16 and above are disabled
            // with the button component off.
            if (LevelId == PouSmash.UserData.UserProgress.MaxAchievedLevelId + 1)
            {
                IlluminateEffect.SetActive(true);
                LevelItemEffect.SetActive(true);
                ActiveImage.SetActive(true);
                DisabledImage.SetActive(false);
                SuccessImage.SetActive(false);
                PouSmash.Instance.EpisodeController.FocusCameraOnLevelPin(LevelId);
            }
            else if (LevelId <= PouSmash.UserData.UserProgress.MaxAchievedLevelId)
            {
                SuccessImage.SetActive(true);
                IlluminateEffect.SetActive(false);
                DisabledImage.SetActive(false);
                ActiveImage.SetActive(false);

                if (BonusRewardIndicator != null && BonusRewardIndicator.activeInHierarchy)
                {
                    BonusRewardIndicator.SetActive(false);

                    // When a completed level's indicator is hidden, its number is shown again
                    // unless the level is a multiple of 40.
                    if (LevelId % 40 != 0)
                    {
                        LevelText.gameObject.SetActive(true);
                    }
                }
            }
            else if (LevelId > PouSmash.UserData.UserProgress.MaxAchievedLevelId)
            {
                DisabledImage.SetActive(true);
                IlluminateEffect.SetActive(false);
                ActiveImage.SetActive(false);
                SuccessImage.SetActive(false);
                GetComponent<Button>().enabled = false;
            }
        }

        protected void FireLoadLevelStarted()
        {
            if (LoadLevelStarted != null)
                LoadLevelStarted();
        }

        protected void SetBossPinProperties()
        {
            // The boss marker is created once as a child and reused on later enables.
            if (BossPin == null)
            {
                BossPin = Instantiate(PouSmash.EpisodeController.BossPin, transform.position, Quaternion.identity, transform);
            }

            // The marker sprite follows the same active, success and disabled split as the pin
            // state, looked up by name in the episode controller's sprite dictionary.
            if (LevelId == PouSmash.UserData.UserProgress.MaxAchievedLevelId + 1)
            {
                BossPin.GetComponent<Image>().sprite = _pouSmash.EpisodeController.MapPinImagesDictionary["BossIndicatorActive"];
            }
            else if (LevelId <= PouSmash.UserData.UserProgress.MaxAchievedLevelId)
            {
                BossPin.GetComponent<Image>().sprite = _pouSmash.EpisodeController.MapPinImagesDictionary["BossIndicatorSuccess"];
            }
            else if (LevelId > PouSmash.UserData.UserProgress.MaxAchievedLevelId)
            {
                BossPin.GetComponent<Image>().sprite = _pouSmash.EpisodeController.MapPinImagesDictionary["BossIndicatorDisabled"];
            }

            SuccessImage.GetComponent<Image>().sprite = _pouSmash.EpisodeController.MapPinImagesDictionary["BossSuccessPin"];
            ActiveImage.GetComponent<Image>().sprite = _pouSmash.EpisodeController.MapPinImagesDictionary["BossActivePin"];
            DisabledImage.GetComponent<Image>().sprite = _pouSmash.EpisodeController.MapPinImagesDictionary["BossDisabledPin"];

            // Multiples of 40 get the large marker raised above the pin, with the stars moved up.
            // Other boss levels use the default scale and offset.
            if (LevelId % 40 == 0)
            {
                BossPin.transform.localScale = BossPinLargeScale;
                BossPin.transform.localPosition = BossPinBossLevelPosition;

                StarsPosition.localPosition = StarsBossPosition;
            }
            else
            {
                BossPin.transform.localScale = BossPinDefaultScale;
                BossPin.transform.localPosition = BossPinPosition;
                StarsPosition.localPosition = StarsDefaultPosition;
            }

            // Boss pins hide the level number. The stars are moved to the last sibling position so
            // they draw above the marker.
            LevelText.gameObject.SetActive(false);

            StarsPosition.SetAsLastSibling();
        }
    }
}
