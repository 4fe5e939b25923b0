/*
 * Shows a notice anchored at the top-centre of its parent. When opened with animation, it slides
 * down from just above the top edge, stays for WaitTime seconds, and slides back up before
 * closing. InitView runs once, on the first open, and computes both positions from the
 * RectTransform's height. Open and close both go through one coroutine that eases the anchored
 * position toward a target and then runs a completion callback.
 */
using Assets.Plugins.Raldadex;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Navigation.Models
{
    public class NoticeView : ContentBase
    {
        #region Properties

        [Header("Notice Settings")]
        public float OpeningMoveTime = 0.5f;

        public float WaitTime = 2f;

        private bool _isInitiliazed = false;

        private RectTransform _rectTransform;

        private Vector2 _startPosition;

        private Vector2 _endPosition;

        #endregion Properties

        #region Content manager methods

        public void OpenNotice(NavParams navParams, bool animate = true)
        {
            // Positions depend on the RectTransform, so they are computed only on the first open
            // and reused afterwards.
            if (_isInitiliazed == false)
            {
                InitView();
                _isInitiliazed = true;
            }

            Open(navParams);

            // Only the animated path reaches OnOpened, and so only that path schedules the timed
            // auto-close; without animation the object is just activated.
            if (animate)
            {
                _rectTransform.anchoredPosition = _startPosition;
                Animate(_endPosition, OpeningMoveTime, OnOpened);
            }
            else
                gameObject.SetActive(true);
        }

        public void CloseNotice()
        {
            Close();
        }

        #endregion Content manager methods

        protected override void Close()
        {
            // base.Close and OnClosed run only after the slide-up completes, so listeners learn of
            // the close once the notice is off-screen.
            Animate(_startPosition, OpeningMoveTime, () =>
            {
                base.Close();
                OnClosed();
            });
        }

        protected override void OnOpened()
        {
            base.OnOpened();

            // Invoke is used by method name, so Close runs WaitTime seconds later (2 by default)
            // unless the component is disabled first.
            Invoke(nameof(Close), WaitTime);
        }

        private void InitView()
        {
            _rectTransform = GetComponent<RectTransform>();

            _rectTransform.anchorMin = new Vector2(.5f, 1);
            _rectTransform.anchorMax = new Vector2(.5f, 1);
            _rectTransform.pivot = new Vector2(.5f, 1);

            _rectTransform.anchoredPosition = new Vector3(0f, 0f, 0f);
            // With a rect height of 100, the end position is (0,-5), just below the top edge, and
            // the start position is (0,120), fully above it with a 25-unit margin.
            _endPosition = _rectTransform.anchoredPosition + new Vector2(0f, -5f);
            _startPosition = _endPosition + new Vector2(0f, _rectTransform.rect.height + 25f);
        }

        private void Animate(Vector3 toPosition, float moveTime, System.Action completeCallback)
        {
            MELRETRACoroutineController.StartChildCoroutine(NoticeAnimationCoroutine(toPosition, moveTime, completeCallback));
        }

        private IEnumerator NoticeAnimationCoroutine(Vector3 toPosition, float moveTime, System.Action completeCallback)
        {
            float time = 0;

            // Each step lerps from the current position, not the start, so the motion slows as it
            // nears the target. The time counter advances 0.01 per wait, and each WaitForSeconds
            // lasts at least one frame, so the real duration grows at low frame rates.
            while (time < moveTime)
            {
                _rectTransform.anchoredPosition = Vector2.LerpUnclamped(_rectTransform.anchoredPosition, toPosition, time / moveTime);
                time += 0.01f;

                yield return new WaitForSeconds(0.01f);
            }

            time = 0;
            // Snaps to the exact target, because the stepped lerp stops short of it when the loop
            // ends.
            _rectTransform.anchoredPosition = toPosition;
            completeCallback();
            yield return null;
        }
    }
}
