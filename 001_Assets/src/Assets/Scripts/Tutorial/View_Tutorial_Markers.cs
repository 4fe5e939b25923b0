/*
 * Drives one tutorial marker image that either bobs beside a target object or keeps sliding
 * between two points. PointOutToObject and DragBetweenPositions each pick a sprite and reset the
 * marker's scale, rotation and position. They then cancel its running tweens and start looping
 * LeanTween scale and move tweens from a deferred callback. The two private flags record which
 * mode was started, and each mode's Stop, Pause and Resume return at once unless that mode's flag
 * is set. Both modes drive the same ImageMarker, so starting one replaces the other's tweens but
 * leaves the other's flag as it was.
 */
using Assets.Plugins.Raldadex;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial
{
    public class View_Tutorial_Markers : MonoBehaviour
    {
        public Image ImageMarker;
        public Sprite SpriteArrow;
        public Sprite SpriteHand;
        
        public enum MarkerPosition
        {
            LeftToRight,
            TopToBottom,
            RightToLeft,
            BottomToTop
        }

        public enum MarkerType
        {
            Arrow,
            Hand
        }

        /// <summary>
        /// Set by PointOutToObject and cleared only by StopPointOut; PausePointOut and
        /// ResumePointOut act only while it is true.
        /// </summary>
        private bool _isPointingOut;
        /// <summary>
        /// Plays the same role for the drag mode: set by DragBetweenPositions and cleared only by
        /// StopDrag.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Sets how far the pointing tween travels from its start point: LeftToRight, for example,
        /// moves 0.5 units right and then back.
        /// </summary>
        private const float markerDisplacementOffsetMultiplier = .5f;
        
        #region General Control

        public void EnableMarkerObject()
        {
            gameObject.SetActive(true);
        }

        public void DisableMarkerObject()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Pauses whichever modes are flagged; if neither flag is set, both calls return at once
        /// and the marker is left as it is.
        /// </summary>
        public void PauseMarkerObject()
        {
            PausePointOut();
            PauseDrag();
        }

        public void ResumeMarkerObject()
        {
            ResumePointOut();            
            ResumeDrag();
        }

        #endregion        

        #region PointingOut

        /// <summary>
        /// Pointing is flagged as active before the marker is placed, so later Pause, Resume and
        /// Stop calls act on it. Any type other than Arrow gets the hand sprite. The image and the
        /// root object are switched on after the tweens have been scheduled.
        /// </summary>
        public void PointOutToObject(Transform target, MarkerType markerType, MarkerPosition markerPosition, Vector2 offset, float moveTime = 1f, float scaleFactor = 1.1f, bool onlyScale = false)
        {
            _isPointingOut = true;
            ImageMarker.sprite = markerType == MarkerType.Arrow ? SpriteArrow : SpriteHand;
            SetPointOutPosition(target, markerPosition, offset, moveTime, scaleFactor, onlyScale);
            ImageMarker.gameObject.SetActive(true);
            EnableMarkerObject();
        }

        private void SetPointOutPosition(Transform target, MarkerPosition markerPosition, Vector2 offset, float moveTime = 1f, float scaleFactor = 1.1f, bool onlyScale = false)
        {
            Quaternion rotation;
            Vector2 moveToDisplacement;

            // Each side pairs a Z rotation for the sprite with a half-unit displacement; any value
            // not listed falls back to the TopToBottom setup.
            switch (markerPosition)
            {
                case MarkerPosition.LeftToRight:
                    rotation = Quaternion.Euler(0f, 0f, 90f);
                    moveToDisplacement = Vector2.right * markerDisplacementOffsetMultiplier;
                    break;
                case MarkerPosition.TopToBottom:
                    rotation = Quaternion.Euler(0f, 0f, 0f);
                    moveToDisplacement = Vector2.down * markerDisplacementOffsetMultiplier;
                    break;
                case MarkerPosition.RightToLeft:
                    rotation = Quaternion.Euler(0f, 0f, -90f);
                    moveToDisplacement = Vector2.left * markerDisplacementOffsetMultiplier;
                    break;
                case MarkerPosition.BottomToTop:
                    rotation = Quaternion.Euler(0f, 0f, 180f);
                    moveToDisplacement = Vector2.up * markerDisplacementOffsetMultiplier;
                    break;
                default:
                    rotation = Quaternion.Euler(0f, 0f, 0f);
                    moveToDisplacement = Vector2.down * markerDisplacementOffsetMultiplier;
                    break;
            }
            // The new scale tween starts from a scale of 1 rather than from wherever an earlier
            // tween left the marker.
            ImageMarker.transform.localScale = Vector3.one;
            ImageMarker.transform.rotation = rotation;
            // The start point is the target's world position plus the offset, in X and Y only. For
            // example, a target at (3, 2) with offset (0, 1) and LeftToRight starts at (3, 3) and
            // moves toward (3.5, 3).
            ImageMarker.transform.position = (Vector2)target.position + offset;
            Vector2 moveTo = (Vector2)ImageMarker.transform.position + moveToDisplacement;
            // Removes the tweens from any earlier call, so repeated calls don't stack several
            // moves and scales on the same object.
            LeanTween.cancel(ImageMarker.gameObject);
            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                // The ping-pong loop scales from 1 up to scaleFactor and back, each leg lasting
                // moveTime. With onlyScale set, the position stays fixed and only this pulse runs.
                LeanTween.scale(ImageMarker.gameObject, Vector2.one * scaleFactor, moveTime).setEase(LeanTweenType.clamp).setLoopPingPong();
                if (onlyScale)
                {
                    return;
                }
                LeanTween.move(ImageMarker.gameObject, moveTo, moveTime).setEase(LeanTweenType.clamp).setLoopPingPong();
            });
        }

        /// <summary>
        /// Clearing the flag makes a second StopPointOut do nothing. Disabling hides the whole
        /// marker object, and the cancel drops all of its tweens, drag tweens included.
        /// </summary>
        public void StopPointOut()
        {
            if (!_isPointingOut)
            {
                return;
            }
            
            _isPointingOut = false;
            DisableMarkerObject();
            LeanTween.cancel(ImageMarker.gameObject);
        }
        
        /// <summary>
        /// Hides only the image child, not the root, and freezes its tweens so that ResumePointOut
        /// carries them on from where they stopped.
        /// </summary>
        public void PausePointOut()
        {
            if (!_isPointingOut)
            {
                return;
            }
            ImageMarker.gameObject.SetActive(false);
            LeanTween.pause(ImageMarker.gameObject);
        }
        public void ResumePointOut()
        {
            if (!_isPointingOut)
            {
                return;
            }
            ImageMarker.gameObject.SetActive(true);
            LeanTween.resume(ImageMarker.gameObject);
        }
        #endregion

        #region Dragging

        /// <summary>
        /// Always uses the arrow sprite. As with pointing, the flag is set before the tweens are
        /// scheduled.
        /// </summary>
        public void DragBetweenPositions(Vector2 dragFrom, Vector2 dragTo, float moveTime = 1f, bool scaleWhenDragging = true)
        {
            _isDragging = true;
            ImageMarker.sprite = SpriteArrow;
            SetDragPosition(dragFrom, dragTo, moveTime, scaleWhenDragging);
            ImageMarker.gameObject.SetActive(true);
            EnableMarkerObject();
        }
        private void SetDragPosition(Vector2 dragFrom, Vector2 dragTo, float moveTime = 1f, bool scaleWhenDragging = true)
        {
            // A 180-degree turn about X flips the arrow vertically for the drag gesture.
            Quaternion rotation = Quaternion.Euler(180f, 0f, 0f);
            ImageMarker.transform.localScale = Vector3.one;
            ImageMarker.transform.rotation = rotation;
            ImageMarker.transform.position = dragFrom;
            LeanTween.cancel(ImageMarker.gameObject);
            MELRETRACoroutineController.DoAfterFixedUpdate(() =>
            {
                // The clamp loop replays the move from dragFrom to dragTo every moveTime and then
                // jumps back to the start, instead of going back and forth as pointing does. With
                // scaleWhenDragging set, the marker also grows from 1 to 1.4 on each pass.
                LeanTween.move(ImageMarker.gameObject, dragTo, moveTime).setEase(LeanTweenType.clamp).setLoopClamp();
                if (!scaleWhenDragging)
                {
                    return;
                }
                const float toScale = 1.4f;
                LeanTween.scale(ImageMarker.gameObject, Vector2.one * toScale, moveTime).setEase(LeanTweenType.clamp).setLoopClamp();
            });
        }
        
        /// <summary>
        /// Shuts down the same way as StopPointOut, and it also cancels pointing tweens because
        /// both modes share ImageMarker.
        /// </summary>
        public void StopDrag()
        {
            if (!_isDragging)
            {
                return;
            }
            _isDragging = false;
            DisableMarkerObject();
            LeanTween.cancel(ImageMarker.gameObject);
        }
        public void PauseDrag()
        {
            if (!_isDragging)
            {
                return;
            }
            ImageMarker.gameObject.SetActive(false);
            LeanTween.pause(ImageMarker.gameObject);
        }
        public void ResumeDrag()
        {
            if (!_isDragging)
            {
                return;
            }
            ImageMarker.gameObject.SetActive(true);
            LeanTween.resume(ImageMarker.gameObject);
        }
        
        #endregion
    }
}
