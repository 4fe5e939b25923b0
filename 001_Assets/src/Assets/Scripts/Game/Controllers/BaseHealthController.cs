/*
 * Tracks the player base's health, draws it as an animated fill bar, and announces changes and
 * depletion through static events. OnEnable subscribes to hero damage and resets health to the
 * maximum for the user's current aura level. Damage and healing both go through
 * DecreaseOrIncreasePlayerHealth, which updates the value, fires BaseHealthChanged and restarts a
 * coroutine that eases the bar toward the new ratio. EnergyIsOver fires only when a decrease
 * animation finishes with health at zero. Healing also plays a particle effect on the bar, and
 * aura hit effects come from an object pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts;
using UnityEngine.SceneManagement;
using Assets.Scripts.Game.Behaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Controllers
{
    public class BaseHealthController : MonoBehaviour
    {
        /// <summary>
        /// Raised from the end of the decrease animation, not at the moment health reaches zero.
        /// </summary>
        public static Action EnergyIsOver;
        /// <summary>
        /// Carries the current and maximum health after each change.
        /// </summary>
        public static Action<double, int> BaseHealthChanged;
        public double CurrentBaseHealth;
        public Image BaseHealthBar;
        public Image BaseHealthBarIcon; 
        public GameObject AuraDamageEffect;
        
        /// <summary>
        /// When true, hero damage events are dropped before reaching the health logic; direct calls
        /// to DecreaseOrIncreasePlayerHealth still apply.
        /// </summary>
        public bool DisableDamage;
        /// <summary>
        /// Reads the singleton on every access instead of caching it.
        /// </summary>
        private PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }
        public GameObject HealthBarEffect;

        private void Start()
        {
            
          
        }

        private void OnEnable()
        {
            BaseHeroBehaviour.GetDamaged += GetDamaged;
                
            // The aura level indexes HomeBase.Stats, so the user's level must be a valid index.
            // Re-enabling the component resets health to full for the level at that time.
            _auraLevel                      = (byte) _pouSmash.UserData.UserHomeBase.level;
            MaxBaseHealthAmount             = _pouSmash.HomeBase.Stats[_auraLevel].health;
            CurrentBaseHealth               = MaxBaseHealthAmount;
            BaseHealthBarIcon.sprite        = _pouSmash.GeneralSpriteHandler.GetAuraIconWithLevel(_pouSmash.UserData.UserHomeBase.level);


            BaseHealthBar.fillAmount        = 1f;
        }

        private void OnDisable()
        {
            BaseHeroBehaviour.GetDamaged -= GetDamaged;
            if (_healthBarCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_healthBarCoroutine);
                _healthBarCoroutine = null;
            }

        }

        public void ShowHealthBar()
        {
            if (gameObject != null)
            {
                gameObject.SetActive(true);
            }
        }

        public void HideHealthBar()
        {
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }

        private byte    _auraLevel;
        /// <summary>
        /// Overwritten in OnEnable from the level's stats; 100 holds only until the first enable.
        /// </summary>
        public  int     MaxBaseHealthAmount = 100;
        
        /// <summary>
        /// Tracks the heal particle effect separately from the bar animation, so each can be
        /// restarted without cancelling the other.
        /// </summary>
        private Coroutine            HealthBarEffectCoroutine;
        
        private void GetDamaged(double enemyHitPower)
        {
            if(DisableDamage)
                return;

           
            DecreaseOrIncreasePlayerHealth(enemyHitPower);
        }

        
        
        private Coroutine _healthBarCoroutine;

        /// <summary>
        /// Does nothing before or after the game. The bar is first snapped to the pre-change ratio
        /// so an interrupted animation restarts from the right place. For example, with a maximum
        /// of 100, health 80 and damage 30, the fill becomes 0.8, health becomes 50,
        /// BaseHealthChanged(50, 100) fires, and the bar eases to 0.5. Health never drops below 0.
        /// A heal when already full returns without firing anything; otherwise health is capped at
        /// the maximum, so 90 plus 25 becomes 100.
        /// </summary>
        public void DecreaseOrIncreasePlayerHealth(double healthChangeAmount, bool isIncreasing = false)
        {
            if (GamePanelView.CurrentGameState == GameStates.AfterGame ||
                GamePanelView.CurrentGameState == GameStates.BeforeGame)
            {
                return;
            }
            
            BaseHealthBar.fillAmount = (float)CurrentBaseHealth / (float) MaxBaseHealthAmount;
            
            if (!isIncreasing)
            {
                CurrentBaseHealth -= healthChangeAmount;
                if (CurrentBaseHealth < 0)
                {
                    CurrentBaseHealth = 0;
                }

                FireBaseHealthChanged(CurrentBaseHealth, MaxBaseHealthAmount);
                
                // Stopping the previous animation first keeps only one coroutine driving the fill
                // amount.
                if (_healthBarCoroutine != null)
                {
                    MELRETRACoroutineController.StopChildCoroutine(_healthBarCoroutine);
                }

                _healthBarCoroutine = MELRETRACoroutineController.StartChildCoroutine(IncreaseOrDecreasePlayerHealthCoroutine(healthChangeAmount, TempConstants.WAVE_INDICATOR_LERP_DELTA, false,
                    true));
            }
            else
            {
                if (CurrentBaseHealth >= MaxBaseHealthAmount)
                    return;
                
                CurrentBaseHealth = Mathf.Min(MaxBaseHealthAmount, (float)(CurrentBaseHealth + healthChangeAmount));
                FireBaseHealthChanged(CurrentBaseHealth, MaxBaseHealthAmount);

                if (HealthBarEffectCoroutine != null)
                {
                    MELRETRACoroutineController.StopChildCoroutine(HealthBarEffectCoroutine);
                    HealthBarEffectCoroutine = null;
                }

                HealthBarEffectCoroutine = MELRETRACoroutineController.StartChildCoroutine(HealtBarEfftectCoroutine(1.5f));
                if (_healthBarCoroutine != null)
                {
                    MELRETRACoroutineController.StopChildCoroutine(_healthBarCoroutine);
                }

                _healthBarCoroutine = MELRETRACoroutineController.StartChildCoroutine(IncreaseOrDecreasePlayerHealthCoroutine(
                    healthChangeAmount, TempConstants.WAVE_INDICATOR_LERP_DELTA, true,
                    true));
            }
            
            // Shows the pause button only while health is above zero; a heal that returned early
            // above never reaches this line.
            _pouSmash.CommonUiController.PauseButton.gameObject.SetActive(CurrentBaseHealth > 0);
            
        }

        /// <summary>
        /// The target is read from CurrentBaseHealth when the coroutine starts and clamped to
        /// between 0 and the maximum. Lerping closes a fraction delta of the remaining gap each
        /// fixed update and never reaches the target exactly, so an epsilon of 0.002 ends the loop
        /// once the bar is close enough. The linear mode steps by delta and uses no margin.
        /// </summary>
        public IEnumerator IncreaseOrDecreasePlayerHealthCoroutine(double healthChangeAmount, float delta,
            bool isIncreasing = false, bool useLerp = false)
        {
            var targetHealth = CurrentBaseHealth;
            if (targetHealth > MaxBaseHealthAmount)
                targetHealth = MaxBaseHealthAmount;

            if (targetHealth < 0)
                targetHealth = 0;


            float epsilon;
            
            if (useLerp)
            {
                epsilon = 0.002f;
            }
            else
            {
                epsilon = 0f;
            }

            
            if (!isIncreasing)
            {
                // Example: a target ratio of 0.5 with epsilon 0.002 stops once the fill drops
                // below 0.502.
                while (BaseHealthBar.fillAmount >= (targetHealth / (float)MaxBaseHealthAmount) + epsilon)
                {
                    if (useLerp)
                    {
                        BaseHealthBar.fillAmount = Mathf.Lerp(BaseHealthBar.fillAmount,
                            (float) (targetHealth / (float) MaxBaseHealthAmount), delta);

                    }
                    else
                    {
                        BaseHealthBar.fillAmount -= delta;
                    }
                    
                    yield return new WaitForFixedUpdate();
                }
                
                // Checked only after the bar reaches its target. If a later hit stops this
                // coroutine, the new coroutine it starts performs the check instead.
                if (CurrentBaseHealth <= 0)
                {
                    if (EnergyIsOver != null) EnergyIsOver();
                }
            }
            else
            {
                while (BaseHealthBar.fillAmount <= (targetHealth / (float)MaxBaseHealthAmount) - epsilon)
                {
                    if (useLerp)
                    {
                        BaseHealthBar.fillAmount = Mathf.Lerp(BaseHealthBar.fillAmount,
                            (float) (targetHealth / (float) MaxBaseHealthAmount), delta);
                    }
                    else
                    {
                        BaseHealthBar.fillAmount += delta;
                    }
                    yield return new WaitForFixedUpdate();
                }
            }
        }

        public void IncreaseEnergy()
        {
        }

        /// <summary>
        /// Resets to full health without firing BaseHealthChanged or animating the bar.
        /// </summary>
        public void FullEnergy()
        {
            CurrentBaseHealth = MaxBaseHealthAmount;
            BaseHealthBar.fillAmount = (float)CurrentBaseHealth / (float) MaxBaseHealthAmount;
        }

        /// <summary>
        /// Places the pooled effect at the hit point, turns its up axis along the surface normal,
        /// and returns it to the pool after two seconds.
        /// </summary>
        public void PlayAuraDamageEffect(Vector3 hitPosition, Vector3 hitNormal)
        {
            var effect = ObjectPoolManager.Spawn(AuraDamageEffect, _pouSmash.GamePanelView.transform);
            effect.transform.position = hitPosition;
            effect.transform.up = hitNormal;
                
            ObjectPoolManager.Recycle(effect, 2f);
        }

        /// <summary>
        /// Plays every child particle system for the given time, stops them, and waits the same
        /// time again so already emitted particles can fade before the object is hidden. With 1.5
        /// the whole effect lasts 3 seconds.
        /// </summary>
        private IEnumerator HealtBarEfftectCoroutine(float time)
        {
            HealthBarEffect.SetActive(true);
            var particleSystemsOnObject = HealthBarEffect.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystemsOnObject)
            {
                particleSystem.Play();
            }
            yield return new WaitForSeconds(time);
            foreach (var particleSystem in particleSystemsOnObject)
            {
                particleSystem.Stop();
            }
            yield return new WaitForSeconds(time);
            HealthBarEffect.SetActive(false);
        }

        /// <summary>
        /// Invokes the event with the CurrentBaseHealth field rather than the parameter; both
        /// callers pass that field, so the values match.
        /// </summary>
        private void FireBaseHealthChanged(double currentBaseHealth, int maxBaseHealth)
        {
            if (BaseHealthChanged != null)
            {
                BaseHealthChanged(CurrentBaseHealth, maxBaseHealth);
            }
        }
    }
}
