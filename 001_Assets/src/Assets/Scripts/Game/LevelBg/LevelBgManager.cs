/*
 * Drives the scrolling level background. A parent transform holds a stack of image slots showing
 * consecutive background sprites, chosen from the episode and level. AssignAllLevelTextures fills
 * the slots and turns the stack on. ParallaxBackground then tweens the parent down one image
 * height per step; after each step it moves the bottom slot to the end of the list and loads the
 * next sprite into it above the top, and it raises ParallaxBgCompleted after the last step. Large
 * hero damage shakes this object through a coroutine, and ScaleBackground tweens the parent's
 * scale. Disabling stops the shake, hides the stack and resets its scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game.Behaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Game.LevelBg
{
    public class LevelBgManager : MonoBehaviour
    {
        /// <summary>
        /// Raised once, after the final step of a ParallaxBackground chain.
        /// </summary>
        public event Action ParallaxBgCompleted;

        public Transform LevelBgParallaxTransform;
        /// <summary>
        /// Order matters: SetRawImages takes the first element as bottom, index 5 as top and the
        /// last as the spare slot, so the list needs at least six images.
        /// </summary>
        public List<Image> LevelBackgroundRawImages;
        public Sprite[] LevelBackgroundTextures;
        public Sprite[] BonusLevelBackgroundTextures;

        /// <summary>
        /// Refreshed by SetRawImages after every fill and every rotation of
        /// LevelBackgroundRawImages.
        /// </summary>
        private Image _bottomRawImage;
        private Image _topRawImage;
        private Image _extraRawImage;

        /// <summary>
        /// Height of one background image, which is the distance moved per parallax step. It stays
        /// zero until Start measures it.
        /// </summary>
        private float _bgMoveOffsetY;
        /// <summary>
        /// Base index stride per episode in LevelBackgroundTextures. It is also the look-ahead from
        /// a level's base index to the sprite loaded into the spare slot.
        /// </summary>
        private const int _divideCount = 6;
        private const int _backgroundChangeOffset = 1;
        private const float _shakeMultiplier = 0.05f;
        private Coroutine _shakeScreenCoroutine;

        #region Unity Callbacks

        private void Start()
        {
            // Measured only after a fixed update, so a ParallaxBackground call made before then
            // moves by zero.
            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                _bgMoveOffsetY = Mathf.Abs(LevelBackgroundRawImages[0].rectTransform.rect.height);
            });
        }

        private void OnEnable()
        {
            RegisterEvents();
        }

        private void OnDisable()
        {
            UnregisterEvents();

            ResetVariables();
        }

        #endregion Unity Callbacks

        /// <summary>
        /// Returns the stack to its idle state: no shake, parallax parent hidden and scale back to
        /// one.
        /// </summary>
        private void ResetVariables()
        {
            StopShakeScreen();
            SetParallaxStatus(false);

            LevelBgParallaxTransform.transform.localScale = Vector2.one;
        }

        private void SetParallaxStatus(bool parallaxStatus)
        {
            LevelBgParallaxTransform.gameObject.SetActive(parallaxStatus);
        }

        /// <summary>
        /// A non-bonus level fills slot i with LevelBackgroundTextures[offset + i], where offset is
        /// (levelId-1) + (episodeId-1)*6, plus 1 on an episode's last level. For example, episode 2
        /// level 3 gives offset 8, so the slots get sprites 8, 9, 10 and so on. An out-of-range
        /// index leaves that slot's sprite unchanged. Bonus levels copy
        /// BonusLevelBackgroundTextures in order.
        /// </summary>
        public void AssignAllLevelTextures(int episodeId, int levelId, bool isLastLevelOfEpisode,
            bool isBonusLevel = false)
        {
            if (!isBonusLevel)
            {
                var changeOffset = GetAppropriateIndexAsChangeOffset(episodeId, levelId);
                if (isLastLevelOfEpisode)
                {
                    changeOffset += _backgroundChangeOffset;
                }

                for (var i = 0; i < LevelBackgroundRawImages.Count; i++)
                {
                    var realIndex = changeOffset + i;

                    if (realIndex < 0 || realIndex >= LevelBackgroundTextures.Length)
                    {
                        continue;
                    }

                    LevelBackgroundRawImages[i].sprite = LevelBackgroundTextures[realIndex];
                }
            }
            else
            {
                for (int i = 0; i < LevelBackgroundRawImages.Count; i++)
                {
                    if (i >= BonusLevelBackgroundTextures.Length)
                    {
                        continue;
                    }

                    LevelBackgroundRawImages[i].sprite = BonusLevelBackgroundTextures[i];
                }
            }

            SetRawImages();

            SetParallaxStatus(true);
        }

        public void AssignSpecialLevelTextures(int levelId)
        {
        }

        /// <summary>
        /// Each call moves the parent down by one image height. On completion it rotates the images
        /// and calls itself with levelId+1 and one step fewer, so parallaxAmount 3 chains three
        /// moves before ParallaxBgCompleted fires. A parallaxAmount of 0 or less still performs one
        /// move.
        /// </summary>
        public void ParallaxBackground(int episodeId, int levelId, int parallaxAmount = 1, float delay = 0, float speed = 1,
            float moveTime = 1, LeanTweenType animationTweenType = LeanTweenType.clamp)
        {
            var newYPos = LevelBgParallaxTransform.transform.localPosition.y - _bgMoveOffsetY;

            LeanTween.moveLocalY(LevelBgParallaxTransform.gameObject, newYPos, moveTime).setDelay(delay).setEase(
              animationTweenType).setOnComplete(()=> {
                RearrangeBackgroundRawImages(episodeId, levelId);
                if (--parallaxAmount > 0) {
                  ParallaxBackground(episodeId, ++levelId, parallaxAmount, delay, speed, moveTime, animationTweenType);
                } else {
                  FireParallaxBgCompleted();
                }
              }
            );
        }

        /// <summary>
        /// The bottom image has scrolled out of view, so it goes to the end of the list and becomes
        /// the spare slot. SetRawImages then re-reads bottom, top and spare from the new order.
        /// </summary>
        private void RearrangeBackgroundRawImages(int episodeId, int levelId)
        {
            LevelBackgroundRawImages.Remove(_bottomRawImage);
            LevelBackgroundRawImages.Add(_bottomRawImage);

            SetRawImages();

            AssignNextLevelTexture(episodeId, levelId);
        }

        private void AssignNextLevelTexture(int episodeId, int levelId)
        {
            Vector2 topRawImagePos = _topRawImage.transform.localPosition;

            // The spare is placed one image height above the top image so it scrolls in on the
            // next step. This happens even when no sprite is loaded below.
            _extraRawImage.transform.localPosition = topRawImagePos + Vector2.up * _bgMoveOffsetY;

            // Loads the sprite six past the level's base index, e.g. episode 1 level 2 gives 1 + 6
            // = 7. An out-of-range index keeps the spare's old sprite.
            var changeOffset = GetAppropriateIndexAsChangeOffset(episodeId, levelId) + _divideCount;

            if (changeOffset < 0 || changeOffset >= LevelBackgroundTextures.Length)
            {
                return;
            }

            _extraRawImage.sprite = LevelBackgroundTextures[changeOffset];
        }

        private void SetRawImages()
        {
            _bottomRawImage = LevelBackgroundRawImages.First();
            _topRawImage = LevelBackgroundRawImages[5];
            _extraRawImage = LevelBackgroundRawImages.Last();
        }

        private int GetAppropriateIndexAsChangeOffset(int episodeId, int levelId)
        {
            return (levelId - 1) + ((episodeId - 1) * _divideCount);
        }

        #region Register Events

        private void RegisterEvents()
        {
            BaseHeroBehaviour.GetDamaged += BaseHeroBehaviour_GetDamaged;
        }

        private void UnregisterEvents()
        {
            BaseHeroBehaviour.GetDamaged -= BaseHeroBehaviour_GetDamaged;
        }

        private void BaseHeroBehaviour_GetDamaged(double damageAmount)
        {
            // Only hits of 50 or more shake, with a hardness of 0.05 per damage point, e.g. 80
            // damage shakes with hardness 4 for 0.2 seconds. The call goes through the singleton's
            // LevelBgManager rather than this instance.
            if (damageAmount >= 50d)
            {
                PouSmash.Instance.GamePanelView.LevelBgManager.StartShakeScreen((float)damageAmount * _shakeMultiplier, 0.2f);
            }
        }

        #endregion Register Events

        public void StartShakeScreen(float hardness, float shakeTime, Action actionToInvoke = null)
        {
            // A running shake is neither restarted nor extended, and new requests are dropped
            // until it ends.
            if (_shakeScreenCoroutine != null)
            {
                return;
            }

            _shakeScreenCoroutine =
                MELRETRACoroutineController.StartChildCoroutine(ShakeScreen(hardness, shakeTime, actionToInvoke));
        }

        /// <summary>
        /// Each loop alternates the local position between a random offset of 1 to hardness on both
        /// axes and one of -hardness to -1, with a fixed update between them. At the end it
        /// restores the saved position, runs the callback and clears the handle so a new shake can
        /// start.
        /// </summary>
        public IEnumerator ShakeScreen(float hardness, float shakeTime, Action actionToInvoke = null)
        {
            var previousPos = transform.localPosition;
            var timer = 0f;

            while (timer <= shakeTime)
            {
                transform.localPosition = new Vector2(UnityEngine.Random.Range(1, hardness),
                    UnityEngine.Random.Range(1, hardness));
                yield return new WaitForFixedUpdate();
                transform.localPosition = new Vector2(UnityEngine.Random.Range(-hardness, -1),
                    UnityEngine.Random.Range(-hardness, -1));
                yield return new WaitForFixedUpdate();
                timer += Time.deltaTime;
            }

            transform.localPosition = previousPos;

            actionToInvoke?.Invoke();
            _shakeScreenCoroutine = null;
        }

        public void StopShakeScreen()
        {
            if (_shakeScreenCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_shakeScreenCoroutine);
                _shakeScreenCoroutine = null;
            }

            // Stopping resets the position to the origin rather than to the position saved when
            // the shake began.
            transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// After startDelayTime the parent tweens to toScale. On completion the scale is set
        /// exactly to toScale before the callback runs.
        /// </summary>
        public void ScaleBackground(Vector3 toScale, float startDelayTime, float scaleTime, LeanTweenType tweenType, Action callback = null)
        {
            MELRETRACoroutineController.DoAfterGivenTime(startDelayTime, () =>
            {
                LeanTween.scale(LevelBgParallaxTransform.gameObject, toScale, scaleTime)
                         .setEase(tweenType)
                         .setOnComplete(() =>
                         {
                             LevelBgParallaxTransform.transform.localScale = toScale;
                             callback?.Invoke();
                         });
            });
        }

        private void FireParallaxBgCompleted()
        {
            ParallaxBgCompleted?.Invoke();
        }
    }
}
