/*
 * Plays a cinematic video inside a popup. The clip URL is built from a configured root, a
 * resolution folder picked by screen aspect ratio, and a per-type file name. Open stores the
 * cinematic type. OnOpened silences music, sets up the VideoPlayer and calls PrepareVideo, which
 * shows a loading popup until the player is prepared. Depending on the type's interaction, the
 * video then starts right after a cloud transition, or after the player confirms a phone-call or
 * message object. While playing, subtitles run alongside, and the button panel slides in near the
 * end. Coroutine handles are kept in fields so skip, restart, error and disable can stop them.
 */
using Assets.Plugins.Raldadex;
using Assets.Scripts.Common;
using Assets.Scripts.Helpers.Utils;
using Assets.Scripts.Navigation;
using Assets.Scripts.Navigation.Models;
using CodeStage.AntiCheat.ObscuredTypes;
using PouSmashLibrary.Data.Helpers.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Assets.Scripts.Views.Popups
{
    public class CinematicPopupView : PopupView
    {
        /// <summary>
        /// Raised with the skip result through FireCinematicCompleted; the only call here passes
        /// false, from the skip path.
        /// </summary>
        public static event Action<bool> CinematicCompleted;

        [Header("Cinematic Variables")]
        public VideoPlayer VideoPlayer;
        public RawImage VideoScreenImage;
        public AudioSource VideoAudioSource;
        public Button SkipButton;
        public Button ContinueButton;
        public RectTransform ButtonPanel;
        public Image BackgroundImage;
        /// <summary>
        /// GetSubtitleAsset returns the first entry whose cinematic type and language both match,
        /// so a later duplicate entry is never used.
        /// </summary>
        public List<SubtitleItem> Subtitles = new List<SubtitleItem>();

        [Header("Audio Variables")]
        public AudioSource MessageEffectAudio;
        public AudioSource TelephoneRingingAudio;
        public AudioSource AnswerButtonAudio;

        [SerializeField]
        public CinematicInteractionsDictionary CinematicInteractions = new CinematicInteractionsDictionary();
        [SerializeField]
        public CinematicInteractionObjectsDictionary CinematicInteractionObjects = new CinematicInteractionObjectsDictionary();
        /// <summary>
        /// File names that PrepareVideo appends after the resolution folder, giving for example
        /// "{root}/720x1280/Opening.mp4"; a type missing here makes PrepareVideo throw.
        /// </summary>
        public Dictionary<CinematicType, string> Cinematics = new Dictionary<CinematicType, string>
        {
            { CinematicType.Opening, "Opening.mp4" },
            { CinematicType.Episode1PrepareForBoss, "Episode1PrepareForBoss.mp4" },
            { CinematicType.Episode1BeforeBonus, "Episode1BeforeBonus.mp4" },
            { CinematicType.Episode1AfterBonus, "Episode1AfterBonus.mp4" },
            { CinematicType.Episode1AfterBoss, "Episode1AfterBoss.mp4" },
            { CinematicType.Episode2PrepareForBoss, "Episode2PrepareForBoss.mp4" },
            { CinematicType.Episode2BeforeBonus, "Episode2BeforeBonus.mp4" },
            { CinematicType.Episode2AfterBonus, "Episode2AfterBonus.mp4" },
            { CinematicType.Episode2AfterBoss, "Episode2AfterBoss.mp4" },
            { CinematicType.Episode3PrepareForBoss, "Episode3PrepareForBoss.mp4" },
            { CinematicType.Episode3AfterBoss, "Episode3AfterBoss.mp4" },
            { CinematicType.Ending, "Ending.mp4" }
        };

        /// <summary>
        /// Target anchoredPosition values for ButtonPanel used by MoveButtonPanel: this one when
        /// closing the panel.
        /// </summary>
        private readonly Vector2 _buttonPanelHidePos = new Vector2(350, -30);
        /// <summary>
        /// Used when the panel opens without the restart step, at the start of replays of an
        /// already watched cinematic.
        /// </summary>
        private readonly Vector2 _buttonPanelRestartHidePos = new Vector2(225, -30);
        /// <summary>
        /// Used when the panel opens with showRestart, which happens once per playback past 80
        /// percent.
        /// </summary>
        private readonly Vector2 _buttonPanelDefaultPos = new Vector2(50, -30);

        private CinematicType _currentCinematicType;
        private Coroutine _playVideoCoroutine = null;
        private Coroutine _playSubtitleCoroutine = null;
        private Coroutine _moveButtonPanelCoroutine = null;
        private Coroutine _prepareVideoCoroutine = null;
        /// <summary>
        /// Reset at the start of each playback so the 80 percent step in PlayVideoCoroutine fires
        /// once per play.
        /// </summary>
        private bool _isMovePanelStarted = false;

        private void OnEnable()
        {

        }

        /// <summary>
        /// Stops the running subtitle coroutine when the view is disabled, and clears its handle so
        /// PlayVideoCoroutine does not try to stop it again.
        /// </summary>
        private void OnDisable()
        {
            if (_playSubtitleCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_playSubtitleCoroutine);
                _playSubtitleCoroutine = null;
            }
        }

        protected override void Open(NavParams navParams)
        {
            // The cast throws if the popup is opened with anything other than
            // CinematicPopupParams; the type is stored here because OnOpened and the later
            // callbacks read it.
            var cinematicParams = (CinematicPopupParams)navParams;
            _currentCinematicType = cinematicParams.CinematicType;

            ButtonPanel.gameObject.SetActive(false);
            ContinueButton.gameObject.SetActive(false);
            // Starts the background fully transparent; PlayVideoCoroutine darkens it to half alpha
            // near the end and PrepareVideo fades it back to transparent.
            BackgroundImage.color = new Color(0f, 0f, 0f, 0f);
            base.Open(navParams);
        }

        protected override void Close()
        {
            // Restores the chi energy indicator that PrepareVideoCoroutine and PlayVideoCoroutine
            // hide, and turns music back on only if the music setting is on.
            PouSmash.Instance.ChiEnergyController.SetVisibilityChiEnergyIndicator(true);

            if (_pouSmash.AudioController.GetMusicStatus() == MusicStatus.On)
            {
                PouSmash.Instance.AudioController.TurnOnMusic(true);
            }

            base.Close();
        }

        /// <summary>
        /// Runs the whole start-up sequence: music off, player set up, clip prepared, then the
        /// interaction chosen for this cinematic type.
        /// </summary>
        protected override void OnOpened()
        {
            base.OnOpened();

            if (_pouSmash.AudioController.GetMusicStatus() == MusicStatus.On)
            {
                PouSmash.Instance.AudioController.TurnOffMusic(true);
            }
            InitVideoScreen();

            // The callback runs once the clip is prepared. CloudTransition plays the transition
            // animation and then the video. Every other interaction plays its sound when effects
            // are on and shows its object, and the video then waits for the matching OkeyPressed
            // handler.
            PrepareVideo(_currentCinematicType, () =>
            {
                CinematicInteractionType interactionType = CinematicInteractions[_currentCinematicType];

                switch (interactionType)
                {
                    case CinematicInteractionType.CloudTransition:
                        _pouSmash.TransitionAnimationController.PlayAnimation(0, () =>
                        {
                            PlayVideo(_currentCinematicType);
                        });
                        break;

                    default:
                        if (interactionType == CinematicInteractionType.PhoneCall && _pouSmash.AudioController.EffectsStatus == EffectStatus.On)
                        {
                            TelephoneRingingAudio.Play();
                        }

                        if (interactionType == CinematicInteractionType.Message && _pouSmash.AudioController.EffectsStatus == EffectStatus.On)
                        {
                            MessageEffectAudio.Play();
                        }

                        CinematicInteractionObjects[interactionType].SetActive(true);                        
                        break;
                }
            });

        }

        /// <summary>
        /// Hides the panel, then after the transition animation reports the cinematic as not
        /// watched to the end and closes the popup.
        /// </summary>
        public void OnSkipButtonClick()
        {
            MoveButtonPanel(false);
            _pouSmash.TransitionAnimationController.PlayAnimation(0, () =>
            {
                FireCinematicCompleted(false);
                CloseVideo();
            });         
        }

        /// <summary>
        /// Stops the current playback and hides Continue and the panel. It then prepares the same
        /// clip again and plays it directly, skipping the phone-call or message step.
        /// </summary>
        public void OnRestartButtonClick()
        {
            if (_playVideoCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_playVideoCoroutine);
                _playVideoCoroutine = null;
            }

            ContinueButton.gameObject.SetActive(false);

            MoveButtonPanel(false);
            PrepareVideo(_currentCinematicType, () =>
            {
                PlayVideo(_currentCinematicType);
            });
        }

        /// <summary>
        /// Stops the ringing and plays the answer sound if effects are on. The phone-call object
        /// shrinks to zero over 0.35 s; once the tween completes, the video starts and the object
        /// is deactivated.
        /// </summary>
        public void PhoneCallInteraction_OnOkeyPressed()
        {
            TelephoneRingingAudio.Stop();

            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                AnswerButtonAudio.Play();
            }

            LeanTween.scale(CinematicInteractionObjects[CinematicInteractionType.PhoneCall], Vector3.zero * 0.5f, 0.35f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                PlayVideo(_currentCinematicType);
                CinematicInteractionObjects[CinematicInteractionType.PhoneCall].SetActive(false);
            });
        }

        /// <summary>
        /// Same sequence as the phone-call handler, applied to the Message interaction object.
        /// </summary>
        public void MessageInteraction_OnOkeyPressed()
        {
            TelephoneRingingAudio.Stop();

            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                AnswerButtonAudio.Play();
            }

            LeanTween.scale(CinematicInteractionObjects[CinematicInteractionType.Message], Vector3.zero * 0.5f, 0.35f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                PlayVideo(_currentCinematicType);
                CinematicInteractionObjects[CinematicInteractionType.Message].SetActive(false);
            });
        }

        /// <summary>
        /// Routes the video's first audio track to VideoAudioSource. The source is muted and left
        /// without a target unless sound effects are on, so music and effect settings both silence
        /// the cinematic.
        /// </summary>
        private void InitVideoScreen()
        {
            VideoPlayer.errorReceived += VideoPlayer_OnErrorReceived;
            VideoPlayer.enabled = true;
            VideoPlayer.gameObject.SetActive(true);

            VideoAudioSource.playOnAwake = false;
            VideoAudioSource.mute = _pouSmash.AudioController.EffectsStatus == EffectStatus.On ? false : true;

            VideoPlayer.playOnAwake = false;
            VideoPlayer.source = VideoSource.VideoClip;
            VideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            VideoPlayer.EnableAudioTrack(0, true);

            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                VideoPlayer.SetTargetAudioSource(0, VideoAudioSource);
            }
        }

        /// <summary>
        /// Picks the resolution folder from PousmashUtil.AspectRatio. Below 0.5 it uses 886x1920,
        /// 0.5 up to but not including 0.75 uses 720x1280, and 0.75 or more uses 1200x1600. For
        /// example, 0.5625 selects 720x1280. The coroutine handle is kept so
        /// VideoPlayer_OnErrorReceived can stop preparation.
        /// </summary>
        public void PrepareVideo(CinematicType cinematicType, System.Action continueCallback = null)
        {
            string currentCinemaConfigUrl = string.Empty;

            if (PousmashUtil.AspectRatio < 0.5f)
            {
                currentCinemaConfigUrl = string.Format("{0}/886x1920/{1}", _pouSmash.Config.cinematicsRootUrl, Cinematics[cinematicType]);
            }
            else if (PousmashUtil.AspectRatio >= 0.5f && PousmashUtil.AspectRatio < 0.75f)
            {
                currentCinemaConfigUrl = string.Format("{0}/720x1280/{1}", _pouSmash.Config.cinematicsRootUrl, Cinematics[cinematicType]);
            }
            else
            {                
                currentCinemaConfigUrl = string.Format("{0}/1200x1600/{1}", _pouSmash.Config.cinematicsRootUrl, Cinematics[cinematicType]);
            }

            _prepareVideoCoroutine = MELRETRACoroutineController.StartChildCoroutine(PrepareVideoCoroutine(currentCinemaConfigUrl, continueCallback));

            LeanTween.color(BackgroundImage.GetComponent<RectTransform>(), new Color(0f, 0f, 0f, 0f), 0.35f);
        }

        /// <summary>
        /// Shows the in-game loading popup, stops any playing video, loads the URL and polls every
        /// frame until the player reports it is prepared. If an error arrives first,
        /// VideoPlayer_OnErrorReceived stops this coroutine instead.
        /// </summary>
        private IEnumerator PrepareVideoCoroutine(string videoUrl, System.Action continueCallback = null)
        {
            LoadingController.Instance.OpenLoadingPopup(LoadingController.LoadingType.InGame);

            if (VideoPlayer.isPlaying)
            {
                VideoPlayer.Stop();
            }

            VideoPlayer.url = videoUrl;
            VideoPlayer.Prepare();

            while (!VideoPlayer.isPrepared)
            {
                yield return null;
            }

            // The continue callback is called right after the close request, without waiting for
            // the loading popup's close callback.
            LoadingController.Instance.CloseLoadingPopup(() =>
            {
                PouSmash.Instance.ChiEnergyController.SetVisibilityChiEnergyIndicator(false);
            });

            if (continueCallback != null)
            {
                continueCallback();
            }
        }

        /// <summary>
        /// The stored flag key is "IsWatchedBefore" followed by the type name, for example
        /// "IsWatchedBeforeOpening". HasKey is checked first because GetBool is given a default of
        /// true, which alone would treat a never-watched cinematic as watched. Watched cinematics
        /// slide the panel in at once, so skipping is available from the start.
        /// </summary>
        private void PlayVideo(CinematicType cinematicType)
        {
            if (ObscuredPrefs.HasKey(string.Format("IsWatchedBefore{0}", _currentCinematicType)) &&
                ObscuredPrefs.GetBool(string.Format("IsWatchedBefore{0}", _currentCinematicType), true))
            {
                MoveButtonPanel(true);
            }
            else
            {
                MoveButtonPanel(false);
            }

            _playVideoCoroutine = MELRETRACoroutineController.StartChildCoroutine(PlayVideoCoroutine(cinematicType));
        }

        /// <summary>
        /// Starts subtitles for the current language, restarting any previous subtitle coroutine,
        /// then plays the video and polls on each fixed update while it plays. Duration is
        /// frameCount / frameRate. For example, 3000 frames at 30 fps gives 100 s. Past 80 s the
        /// panel opens with Continue and the watched flag is saved, and past 97.5 s the background
        /// fades to half-transparent black.
        /// </summary>
        private IEnumerator PlayVideoCoroutine(CinematicType cinematicType)
        {
            PouSmash.Instance.ChiEnergyController.SetVisibilityChiEnergyIndicator(false);

            _isMovePanelStarted = false;
            VideoScreenImage.texture = VideoPlayer.texture;
            VideoScreenImage.color = new Color(1f, 1f, 1f, 1f);

            TextAsset currentSubtitleAsset = GetSubtitleAsset(cinematicType);

            if (currentSubtitleAsset != null)
            {
                if (_playSubtitleCoroutine != null)
                {
                    MELRETRACoroutineController.StopChildCoroutine(_playSubtitleCoroutine);
                    _playSubtitleCoroutine = null;
                }

                _playSubtitleCoroutine = MELRETRACoroutineController.StartChildCoroutine(GetComponent<SubtitleDisplayer>().Begin(currentSubtitleAsset));
            }

            VideoPlayer.Play();

            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.On)
            {
                VideoAudioSource.Play();
            }

            bool isBackgorundColorChangeStarted = false;
            double videoTime = VideoPlayer.frameCount / VideoPlayer.frameRate;

            while (VideoPlayer.isPlaying)
            {
                double passedTime = VideoPlayer.time;

                if (passedTime / videoTime > 0.8f && !_isMovePanelStarted)
                {
                    _isMovePanelStarted = true;
                    MoveButtonPanel(true, true);
                    ObscuredPrefs.SetBool(string.Format("IsWatchedBefore{0}", _currentCinematicType), true);
                }

                if (passedTime / videoTime > 0.975f && !isBackgorundColorChangeStarted)
                {
                    isBackgorundColorChangeStarted = true;
                    LeanTween.color(BackgroundImage.GetComponent<RectTransform>(), new Color(0f, 0f, 0f, 0.5f), 0.35f);
                }

                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Activates the panel and stops any move already running, so two lerps never fight over
        /// anchoredPosition. With showRestart it also pops Continue in from zero scale over 0.3 s.
        /// </summary>
        private void MoveButtonPanel(bool openPanel, bool showRestart = false)
        {
            ButtonPanel.gameObject.SetActive(true);

            if (_moveButtonPanelCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_moveButtonPanelCoroutine);
                _moveButtonPanelCoroutine = null;
            }

            if (openPanel)
            {
                if (showRestart)
                {
                    _moveButtonPanelCoroutine = MELRETRACoroutineController.StartChildCoroutine(ButtonPanelMoveCoroutine(_buttonPanelDefaultPos, 1f));
                    ContinueButton.gameObject.SetActive(true);
                    ContinueButton.transform.localScale = Vector3.zero;
                    LeanTween.scale(ContinueButton.gameObject, Vector2.one, 0.3f);
                }
                else
                {
                    _moveButtonPanelCoroutine = MELRETRACoroutineController.StartChildCoroutine(ButtonPanelMoveCoroutine(_buttonPanelRestartHidePos, 1f));
                }
            }
            else
            {
                _moveButtonPanelCoroutine = MELRETRACoroutineController.StartChildCoroutine(ButtonPanelMoveCoroutine(_buttonPanelHidePos, 1f));
            }
        }

        /// <summary>
        /// Each fixed step lerps from the panel's current position toward the target by passedTime
        /// / moveTime, so movement slows as it nears the target. With moveTime 1 and a 0.02 s fixed
        /// step, the last step uses a factor of about 0.98, leaving the panel very close to the
        /// target rather than exactly on it.
        /// </summary>
        private IEnumerator ButtonPanelMoveCoroutine(Vector2 movePos, float moveTime)
        {
            float passedTime = 0f;

            while (passedTime < moveTime)
            {
                ButtonPanel.anchoredPosition = Vector2.LerpUnclamped(ButtonPanel.anchoredPosition, movePos, (passedTime / moveTime));
                passedTime += Time.fixedDeltaTime;

                yield return new WaitForFixedUpdate();
            }

            yield return null;
        }

        /// <summary>
        /// Makes the screen transparent and stops the playback coroutine before closing the popup.
        /// </summary>
        private void CloseVideo()
        {
            VideoScreenImage.color = new Color(1f, 1f, 1f, 0f);

            if (_playVideoCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_playVideoCoroutine);
                _playVideoCoroutine = null;
            }

            Close();
        }

        /// <summary>
        /// Matches the localization manager's current language name against the enum name of each
        /// entry; null means the cinematic plays without subtitles.
        /// </summary>
        private TextAsset GetSubtitleAsset(CinematicType cinematicType)
        {
            for (int i = 0; i < Subtitles.Count; i++)
            {
                if (Subtitles[i].CinematicType == cinematicType && I2.Loc.LocalizationManager.CurrentLanguage == Subtitles[i].SubtitleLanguage.ToString())
                {
                    return Subtitles[i].SubtitleTextAsset;
                }
            }

            return null;
        }

        /// <summary>
        /// Stops preparation and closes the loading popup. Once that has closed, it closes the
        /// transition animation, detaches this handler and closes the popup. It then waits for the
        /// popup's Closed event to show the error.
        /// </summary>
        private void VideoPlayer_OnErrorReceived(VideoPlayer source, string message)
        {
            if (_prepareVideoCoroutine != null)
            {
                MELRETRACoroutineController.StopChildCoroutine(_prepareVideoCoroutine);
                _prepareVideoCoroutine = null;
            }

            LoadingController.Instance.CloseLoadingPopup(() =>
            {
                _pouSmash.TransitionAnimationController.CloseAnimation();
                VideoPlayer.errorReceived -= VideoPlayer_OnErrorReceived;

                CloseVideo();

                Nav.Popup.Closed += CinematicPopup_OnClosed;
            });
        }

        /// <summary>
        /// Opens the error popup only after this cinematic popup has closed, and unsubscribes first
        /// so it fires once. The null callback makes ErrorPopupView close itself on Okay.
        /// </summary>
        private void CinematicPopup_OnClosed(ContentType contentType)
        {
            if (contentType == ContentType.CinematicPopup)
            {
                Nav.Popup.Closed -= CinematicPopup_OnClosed;
                Nav.Popup.OpenPopup(new ErrorPopupParams(I2.Loc.ScriptLocalization.Common_Error, ErrorCodes.VideoPlayFail, null));
            }
        }

        /// <summary>
        /// Skips the call when nothing is subscribed, since invoking a null event throws.
        /// </summary>
        private void FireCinematicCompleted(bool isWatched)
        {
            if (CinematicCompleted != null)
            {
                CinematicCompleted(isWatched);
            }
        }
    }
}
