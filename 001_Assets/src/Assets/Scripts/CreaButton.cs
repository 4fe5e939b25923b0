/*
 * A UI button that plays a press sound and uses static state, shared by all instances, to
 * optionally allow only one button press at a time. OnPointerDown records the held button.
 * OnPointerUp and OnPointerExit move it to PreviousPressedButton. In single-press mode,
 * OnPointerClick goes through only for that previous button, and then locks every button for the
 * activation delay. ResetMultiplePress and EnableMultiplePress reset these static flags from
 * outside.
 */
using Assets.Scripts.Common;
using Assets.Plugins.Raldadex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Scripts
{
    public class CreaButton : Button
    {
        /// <summary>
        /// The button currently held down, shared by all instances; null when none is held.
        /// </summary>
        public static CreaButton ActivePressedButton;
        public static CreaButton PreviousPressedButton;

        private AudioSource _buttonAudioSource;
        
        private static bool _canPressAnyButton = true;
        private static bool _canPressMultipleButton = true;
        
        /// <summary>
        /// Seconds that all buttons stay locked after a click in single-press mode; the default is
        /// 1.
        /// </summary>
        private static float _pressActivationDelay = 1f;

        private PouSmash _pouSmash
        {
            get { return PouSmash.Instance; }
        }

        public static void ResetMultiplePress()
        {
            _canPressAnyButton = true;
            _canPressMultipleButton = true;
        }

        public static void EnableMultiplePress(bool active)
        {
            _canPressAnyButton = true;
            _canPressMultipleButton = active;

            // Clears a held button so that a later switch back to single-press mode does not block
            // presses because of it.
            if (active)
            {
                ActivePressedButton = null;
            }
        }
		
        public static void SetPressActivationDelay(float value)
        {
            _pressActivationDelay = value;
        }

        protected override void Awake()
        {
            base.Awake();
            
            // Reuses an existing AudioSource or adds one, and turns playOnAwake off so the clip
            // only plays from OnPointerDown.
            if (gameObject.GetComponent<AudioSource>() != null)
            {
                _buttonAudioSource = gameObject.GetComponent<AudioSource>();
            }
            else
            {
                _buttonAudioSource = gameObject.AddComponent<AudioSource>();
            }

            _buttonAudioSource.playOnAwake = false;
        }


        public override void OnPointerDown(PointerEventData eventData)
        {
            // In single-press mode, a press on a second button while another is held is ignored
            // entirely, including its sound.
            if (ActivePressedButton != null && !_canPressMultipleButton)
            {
                return;
            }
			
            ActivePressedButton = this;
            PreviousPressedButton = null;
            
            _buttonAudioSource.volume = 0.5f;
                
            if (interactable)
            {
                // Replaces the clip only when none is set or the disabled clip is left over from
                // an earlier press, so any other assigned clip is kept.
                if (_buttonAudioSource.clip == null || _buttonAudioSource.clip == _pouSmash.AudioController.DisabledButtonAudioClip)
                {
                    _buttonAudioSource.clip = _pouSmash.AudioController.ActiveButtonAudioClip;
                }
            }
            else
            {
                _buttonAudioSource.clip = _pouSmash.AudioController.DisabledButtonAudioClip;
            }
			
            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                _buttonAudioSource.Play();
            }
			
            // A non-interactable button still plays the disabled sound but does not pass the press
            // to the base Button.
            if (!interactable) return;
            
            base.OnPointerDown(eventData);
        }
		
        
        public override void OnPointerUp(PointerEventData eventData)
        {
            // In single-press mode, only the button that started the press may release it.
            if (ActivePressedButton != this && !_canPressMultipleButton)
            {
                return;
            }
			
            ActivePressedButton = null;
            PreviousPressedButton = this;

            base.OnPointerUp(eventData);
        }
		
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!_canPressAnyButton)
            {
                return;
            }

            // The click counts only if this button was the one most recently released through
            // OnPointerUp or OnPointerExit.
            if (PreviousPressedButton != this && !_canPressMultipleButton)
            {
                return;
            }

            if (!_canPressMultipleButton)
            {
                // Locks every CreaButton until the delay passes; with the default of 1, clicks
                // within the next second are dropped.
                _canPressAnyButton = false;
                
                MELRETRACoroutineController.DoAfterGivenTime(_pressActivationDelay, () =>
                {
                    _canPressAnyButton = true;
                });
            }

            // Cleared so that one release cannot produce a second click.
            PreviousPressedButton = null;
            
            base.OnPointerClick(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (ActivePressedButton != this && !_canPressMultipleButton)
            {
                return;
            }
			
            ActivePressedButton = null;
            // Leaving the button counts like a release, so a click that follows is still accepted.
            PreviousPressedButton = this;
            
            base.OnPointerExit(eventData);
        }
       
    }
}
