/*
 * Shows and hides the protective aura around the player base and switches its edge collider on and
 * off to match. It subscribes in OnEnable to static level events and popup openings. The aura
 * turns on when a story level or survival run starts or the upgrade popup opens, and turns off
 * when either mode completes. Showing fades the sprite in, activates the particle children and
 * blends their start colour to opaque white. Hiding waits one second, then fades the sprite out
 * and deactivates the particles.
 */
using Assets.Plugins.Raldadex;
using Assets.Scripts.Navigation;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;
using System.Collections;
using Assets.Scripts;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Controllers
{
    public class AuraBehaviour : MonoBehaviour
    {
        public GameObject AuraObjects;
        public GameObject AuraSpriteObject;
        public EdgeCollider2D AuraCollider;
        
        /// <summary>
        /// Guards the one-time particle lookup so that repeated enable cycles reuse the same array.
        /// </summary>
        private bool _isInitiliazed;
        private bool _isAuraVisualActive;
        /// <summary>
        /// Child particle systems of AuraObjects, collected once and reused by every show, hide and
        /// colour blend.
        /// </summary>
        private ParticleSystem[] _auraParticles;

        private void OnEnable()
        {
            if (!_isInitiliazed)
            {
                _isInitiliazed = true;
                _auraParticles = AuraObjects.GetComponentsInChildren<ParticleSystem>();
            }

            // These events are static, so the handlers must be removed in OnDisable; otherwise the
            // static delegates would keep calling into a disabled or destroyed component.
            LevelController.LevelStarted += AuraBehaviour_OnStoryModeLevelStarted;
            LevelController.LevelCompleted += AuraBehaviour_OnStoryModeLevelCompleted;
            LevelController.SurvivalStarted += AuraBehaviour_OnSurvivalModeStarted;
            LevelController.SurvivalCompleted += AuraBehaviour_OnSurvivalModeCompleted;

            // Subscribes to popups only if Nav.Popup already exists at enable time; if it is null
            // here, popup openings go unobserved until the next enable.
            if (Nav.Popup != null)
            {
                Nav.Popup.Opened += OnSpellSelectionPopupOpened;
            }
        }

        private void OnDisable()
        {
            LevelController.LevelStarted -= AuraBehaviour_OnStoryModeLevelStarted;
            LevelController.LevelCompleted -= AuraBehaviour_OnStoryModeLevelCompleted;
            LevelController.SurvivalStarted -= AuraBehaviour_OnSurvivalModeStarted;
            LevelController.SurvivalCompleted -= AuraBehaviour_OnSurvivalModeCompleted;

            if (Nav.Popup != null)
            {
                Nav.Popup.Opened -= OnSpellSelectionPopupOpened;
            }
        }

        private void EnableAuraCollider(bool isActive)
        {
            AuraCollider.enabled = isActive;
        }

        private void EnableAura(bool active)
        {

            // The flag changes immediately, even when hiding, although the hide visuals start only
            // one second later.
            _isAuraVisualActive = active;

            if (active)
            {
                // Fades the sprite to 70 percent alpha over one second; easeOutBack overshoots
                // slightly before settling.
                LeanTween.color(AuraSpriteObject, new Color(1f, 1f, 1f, 0.7f), 1f).setEase(LeanTweenType.easeOutBack);
                for (var i = 0; i < _auraParticles.Length; i++)
                {
                    _auraParticles[i].gameObject.SetActive(true);
                }
                
                MELRETRACoroutineController.StartChildCoroutine(ChangeAuraParticleColorCoroutine(new Color(1f,1f,1f,1f),TempConstants.AURA_OPEN_CLOSE_TIME));

            }
            else
            {
                // After the one-second delay the particles are deactivated at once, at the start
                // of the one-second sprite fade rather than at its end.
                MELRETRACoroutineController.DoAfterGivenTime(1f, delegate
                {
                    LeanTween.color(AuraSpriteObject, new Color(1f, 1f, 1f, 0f), 1f).setEase(LeanTweenType.linear);

                    for (var i = 0; i < _auraParticles.Length; i++)
                    {
                        _auraParticles[i].gameObject.SetActive(false);
                    }
                });
            }
        }

        private void OnSpellSelectionPopupOpened(ContentType contentType)
        {
            // Only the upgrade selection popup turns the aura on; popups with any other content
            // type are ignored.
            if (contentType != ContentType.UpgradeSelect)
            {
                return;
            }

            EnableAura(true);
            EnableAuraCollider(true);
        }

        private void AuraBehaviour_OnStoryModeLevelStarted(EpisodeTypes episodeType, int levelId)
        {
            // A story start shows the aura only when it is not already marked active, so the
            // fade-in is not replayed while it is showing; survival starts always show it.
            if (!_isAuraVisualActive)
            {
                EnableAura(true);
                EnableAuraCollider(true);;
            }
        }

        private void AuraBehaviour_OnStoryModeLevelCompleted(LevelResults levelResult, EpisodeTypes episodeType, int levelId, int starCount, int earnedReward, int remainingHealth, float duration, bool isCivilianSmashed)
        {
            EnableAura(false);
            EnableAuraCollider(false);
        }

        private void AuraBehaviour_OnSurvivalModeStarted(EpisodeTypes episodeType)
        {
            EnableAura(true);
            EnableAuraCollider(true);
        }

        private void AuraBehaviour_OnSurvivalModeCompleted(EpisodeTypes episodeType, int totalSurvivalScore, float survivalCompleteDuration, int waveNo)
        {
            EnableAura(false);
            EnableAuraCollider(false);
        }
        
        /// <summary>
        /// Each resumed frame adds Time.fixedDeltaTime to passedTime and lerps every particle's
        /// start colour from its current value toward the target with t = passedTime / changeTime,
        /// so the final step lands on the target. For example, a changeTime of 1 with a 0.02 step
        /// gives about 50 steps. MainModule is a struct handle, so writing ss.startColor updates
        /// the particle system itself.
        /// </summary>
        public IEnumerator ChangeAuraParticleColorCoroutine(Color destinationColor, float changeTime)
        {
            float passedTime = 0;
            while (passedTime < changeTime)
            {
                passedTime += Time.fixedDeltaTime;

                for (int i = 0; i < _auraParticles.Length; i++)
                {
                    ParticleSystem.MainModule ss = _auraParticles[i].main;
                    ss.startColor = Color.Lerp(ss.startColor.color, destinationColor, passedTime / changeTime);


                }

                yield return null;
            }
            yield return null;
        }

    }
}
