/*
 * Plays a countdown each time the object is enabled. Every half second it steps down a sprite,
 * plays audio and punches the image scale with a screen shake. It then unpauses the game panel,
 * turns off smash status, shows the game buttons, unpauses the "Enemy" clock and raises
 * CountDownFinishedEvent. Disabling the object stops a countdown in progress.
 */
using System;
using System.Collections;
using Chronos;
using Chronos.Example;
using Assets.Plugins.Raldadex;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.Controllers
{
    public class CountDownController : ExampleBaseBehaviour
    {
        public GlobalClock Clock;
        public Sprite[] CountDownImages;
        public Image CountDownImage;

        /// <summary>
        /// A public static field rather than an event, so any code can assign or invoke it.
        /// </summary>
        public static Action CountDownFinishedEvent;

        public PouSmash _pouSmash
        {
            get
            {
                return PouSmash.Instance;
            }
        }

        private Coroutine _countDownCoroutine;
        /// <summary>
        /// Starting at 4 gives three ticks (3, 2, 1), using sprite indices 2, 1 and 0.
        /// </summary>
        private int _countDownSeconds = 4;

        private void OnEnable()
        {
            _countDownSeconds = 4;
            // No countdown starts while the Chronos time scale is zero or negative.
            if (time.timeScale > 0)
            {
                _countDownCoroutine = MELRETRACoroutineController.StartChildCoroutine(CountDownCoroutine());
            }
        }

        private void OnDisable()
        {
            if (_countDownCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_countDownCoroutine);
                _countDownCoroutine = null;
            }
        }

        private IEnumerator CountDownCoroutine()
        {
            while (_countDownSeconds > 1)
            {
                _countDownSeconds--;
                _pouSmash.AudioController.PlayCountDownAudio(_countDownSeconds);
                // Hidden before the sprite swap; CountDownImageTween shows it again.
                CountDownImage.gameObject.SetActive(false);
                CountDownImage.sprite = CountDownImages[_countDownSeconds - 1];
                CountDownImageTween();
                yield return new WaitForSeconds(0.5f);
            }

            _pouSmash.GamePanelView.SetPauseStatus(false);
            _pouSmash.GamePanelView.SmashController.SetSmashStatus(false);
            _pouSmash.CommonUiController.ArrangeGameButtons(true);
            _pouSmash.TimeKeeper.Clock("Enemy").paused = false;

            FireCountDownFinishedEvent();
        }

        private void CountDownImageTween()
        {
            CountDownImage.gameObject.SetActive(true);
            // Starts at 20× scale, shrinks to 1 in 0.2 s, overshoots to 1.3 in 0.05 s, then
            // bounces back while shaking the screen.
            CountDownImage.gameObject.transform.localScale = Vector3.one * 20;
            LeanTween.scale(CountDownImage.gameObject, Vector3.one, 0.2f).setOnComplete(() =>
            {
                LeanTween.scale(CountDownImage.gameObject, Vector3.one * 1.3f, 0.05f).setOnComplete(()=>
                {
                    LeanTween.scale(CountDownImage.gameObject, Vector3.one, 0.05f).setEase(LeanTweenType.easeOutBounce);
                    PouSmash.Instance.GamePanelView.LevelBgManager.StartShakeScreen(20f, 0.05f);
                });
            });
        }

        private void FireCountDownFinishedEvent()
        {
            if (CountDownFinishedEvent != null)
            {
                CountDownFinishedEvent();
            }
        }
    }
}
