/*
 * Displays the in-level shield and tracks its health for the current episode. InitShield loads the
 * user's shield for that episode into CurrentShield and must run before DecreaseShieldHealth.
 * DecreaseShieldHealth takes enemy damage off the shield, writes the new health back to the user
 * data and returns any overflow to the caller. While enabled, the view listens to level and
 * survival starts and ends and to popup openings, and fades the shield image in or out through a
 * coroutine. The static ShieldInitialized and ShieldIsDied events fire when a shield is set up and
 * when it breaks.
 */
using System;
using System.Collections;
using Assets.Plugins.Raldadex;
using Assets.Scripts.DTOs.ShieldData;
using Assets.Scripts.Game.Controllers;
using Assets.Scripts.Game.Effects.ShieldEffects.Base;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Views
{
    public class ShieldView : MonoBehaviour
    {
        public Shield CurrentShield;
        public ShieldHealthController ShieldHealthController;
        public Image ShieldImage;
        /// <summary>
        /// Set true by InitShield and false once damage empties the shield.
        /// </summary>
        public bool IsShieldAlive = false;
        public static event Action ShieldInitialized;
        public static event Action ShieldIsDied;

        public int ShieldHealth { get; set; }

        private int _currenEpisode;
        private bool _isInitiliazed;
        /// <summary>
        /// Holds the last requested fade direction, so a story level start does not fade in a
        /// shield that is already visible.
        /// </summary>
        private bool _isShieldVisualActive;

        private void OnEnable()
        {
            LevelController.LevelStarted += ShieldView_OnStoryModeLevelStarted;
            LevelController.LevelCompleted += ShieldView_OnStoryModeLevelCompleted;
            LevelController.SurvivalStarted += ShieldView_OnSurvivalModeStarted;
            LevelController.SurvivalCompleted += ShieldView_OnSurvivalModeCompleted;

            // The popup listener is added only when Nav.Popup is set.
            if (Nav.Popup != null)
            {
                Nav.Popup.Opened += OnSpellSelectionPopupOpened;
            }
        }

        private void OnDisable()
        {
            LevelController.LevelStarted -= ShieldView_OnStoryModeLevelStarted;
            LevelController.LevelCompleted -= ShieldView_OnStoryModeLevelCompleted;
            LevelController.SurvivalStarted -= ShieldView_OnSurvivalModeStarted;
            LevelController.SurvivalCompleted -= ShieldView_OnSurvivalModeCompleted;

            if (Nav.Popup != null)
            {
                Nav.Popup.Opened -= OnSpellSelectionPopupOpened;
            }
        }

        public void InitShield()
        {
            if (this.gameObject.activeInHierarchy == false)
            {
                this.gameObject.SetActive(true);
            }

            _currenEpisode = (int)PouSmash.Instance.EpisodeController.CurrentEpisode;

            IsShieldAlive = true;
            // Expects UserShields to hold an entry keyed by the current episode number.
            CurrentShield = PouSmash.Instance.UserData.UserShields[_currenEpisode].Shield;
            ShieldImage.sprite = PouSmash.Instance.GeneralSpriteHandler
                .GetChakraImageWithId((EpisodeTypes) (byte) _currenEpisode, CurrentShield.ShieldType);
            ShowShieldHealthBar();
            ShieldHealth = CurrentShield.RemainingHealth;
            // The bar is set full no matter what RemainingHealth was just read.
            ShieldHealthController.ShieldHealthBar.fillAmount = 1f;

            if (ShieldInitialized != null)
            {
                ShieldInitialized();
            }
        }

        public void HideShield()
        {
            this.gameObject.SetActive(false);
        }

        public int DecreaseShieldHealth(double enemyHitPoint)
        {
            // The hit is truncated to int. With 30 health left, a 45.7 hit gives -15, so the
            // shield dies and 15 is returned as overflow. A 10 hit leaves 20, which is saved and
            // shown, and 0 is returned.
            var remainingShieldHealth = CurrentShield.RemainingHealth - (int) enemyHitPoint;
            if (remainingShieldHealth <= 0)
            {
                IsShieldAlive = false;
                // ShieldIsDied listeners run before RemainingHealth is zeroed and before the
                // episode's entry is removed from UserShields.
                FireShieldIsDiedEvent();
                CurrentShield.RemainingHealth = 0;
                PouSmash.Instance.UserData.UserShields.Remove((int) PouSmash.Instance.EpisodeController.CurrentEpisode);
                return Mathf.Abs(remainingShieldHealth);
            }

            CurrentShield.RemainingHealth -= (int) enemyHitPoint;
            if (CurrentShield.RemainingHealth < 0)
            {
                CurrentShield.RemainingHealth = 0;
            }

            PouSmash.Instance.UserData.UserShields[_currenEpisode].Shield.RemainingHealth = CurrentShield.RemainingHealth;
            ShieldHealthController.DecreaseShieldHealth(CurrentShield.RemainingHealth);

            return 0;
        }

        public void ShowShieldHealthBar()
        {
            ShieldHealthController.gameObject.SetActive(true);
        }

        public void HideShieldHealthBar()
        {
            ShieldHealthController.gameObject.SetActive(false);
        }

        public void EnableShieldVisual(bool active)
        {
            _isShieldVisualActive = active;

            // Fades alpha to 1 or to 0 over SHIELD_OPEN_CLOSE_TIME while the color stays white.
            // The coroutine is started through MELRETRACoroutineController.
            MELRETRACoroutineController.StartChildCoroutine(active
                ? ChangeOpacityOfImageCoroutine(new Color(1, 1, 1, 1), TempConstants.SHIELD_OPEN_CLOSE_TIME)
                : ChangeOpacityOfImageCoroutine(new Color(1, 1, 1, 0), TempConstants.SHIELD_OPEN_CLOSE_TIME));
        }

        public void EnableShield(bool active)
        {
            if (active)
            {
                this.gameObject.SetActive(true);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        public IEnumerator ChangeOpacityOfImageCoroutine(Color destinationColor, float changeTime)
        {
            float passedTime = 0f;

            // Adds Time.fixedDeltaTime once per frame and lerps from the current color with t =
            // passed/changeTime. With changeTime 0.4 and a step of 0.02 it takes 20 frames, and
            // the last frame has t of about 1, landing on the target.
            while (passedTime < changeTime)
            {
                passedTime += Time.fixedDeltaTime;
                ShieldImage.color = Color.Lerp(ShieldImage.color, destinationColor, passedTime / changeTime);
                yield return null;
            }

            yield return null;
        }

        private void OnSpellSelectionPopupOpened(ContentType contentType)
        {
            // Only the SpellSelection popup fades the shield in.
            if (contentType != ContentType.SpellSelection)
                return;
            EnableShieldVisual(true);
        }


        private void ShieldView_OnStoryModeLevelStarted(EpisodeTypes episodeType, int levelId)
        {
            // Fades in only if the last request was a fade-out.
            if (!_isShieldVisualActive)
            {
                EnableShieldVisual(true);
            }
        }

        private void ShieldView_OnStoryModeLevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            EnableShieldVisual(false);
        }

        private void ShieldView_OnSurvivalModeStarted(EpisodeTypes episodeType)
        {
            EnableShieldVisual(true);
        }

        private void ShieldView_OnSurvivalModeCompleted(EpisodeTypes episodeType, int totalSurvivalScore, float survivalCompleteDuration, int waveNo)
        {
            EnableShieldVisual(false);
        }

        public void FireShieldIsDiedEvent()
        {
            if (ShieldIsDied != null)
            {
                ShieldIsDied();
            }
        }
    }
}
