using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using Assets.Scripts.Game;
using Assets.Scripts.Game.Controllers;
using PouSmashLibrary.Data.Helpers;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class AudioController : MonoBehaviour
    {
        #region Members
        /// <summary>
        /// Handled with the music channel, not effects: MuteMusics and SetMusicVolume drive it, and
        /// VoiceTypes.Sound selects it in PauseAudio, StopAudio and SetVoiceVolume.
        /// </summary>
        public AudioSource SoundAudioSource;
        /// <summary>
        /// OnEnable sets this source to loop. PlayGameMusics picks its clip by level band, and the
        /// survival coroutine swaps it between three clips.
        /// </summary>
        public AudioSource GameMusicAudioSource;
        /// <summary>
        /// Shared by the main menu and the map: PlayMainMenuMusic and PlayMapAudio drive this one
        /// source toward different targets, 0.8 and 0.4 by default.
        /// </summary>
        public AudioSource MainMenuAudioSource;

        public AudioSource CommonButtonAudioSource;
        public AudioSource SpecialButtonsAudioSource;
        public AudioSource SkillAudioSource;
        public AudioSource SkillProgressAudioSource;
        /// <summary>
        /// The three map part sources form an atmosphere layer that PlayMapAtmosphereAudio
        /// crossfades. Their mute and volume follow the effects settings, while MuteMusics starts
        /// and stops them.
        /// </summary>
        public AudioSource MapPart1AudioSource;
        public AudioSource MapPart2AudioSource;
        public AudioSource MapPart3AudioSource;
        /// <summary>
        /// Follows the music mute and volume, and GameMusicCoroutine fades it out when that loop
        /// starts.
        /// </summary>
        public AudioSource MapGeneralAudioSource;
        public AudioSource DisableButtonAudioSource;
        public AudioSource ComboAudioSource;
        public AudioSource DroppableAudioSource;
        public AudioSource ConfirmAudioSource;
        /// <summary>
        /// Not part of MuteEffects or SetEffectsVolume, so only its own play method decides whether
        /// it sounds.
        /// </summary>
        public AudioSource CivilianSmashAudioSource;
        /// <summary>
        /// Created on first use by PlayWhintosserBarkingAudioClip when nothing is assigned in the
        /// inspector.
        /// </summary>
        public AudioSource WhintosserBarkingAudioSource;
        public AudioSource CommonPopupAudioSource;

        /// <summary>
        /// Pool of spell sources: Awake appends seven, and FindAvailableSpellAudioSource adds more
        /// when all are busy. The list must already be non-null when Awake runs.
        /// </summary>
        [HideInInspector]
        public List<AudioSource> SpellAudioSources;
        public AudioSource BombAudioSource;

        /// <summary>
        /// Pool for one-shot in-game clips, seeded with fifteen sources in Awake and grown by
        /// FindAvailableInGameAudioSource.
        /// </summary>
        private List<AudioSource> InGameEffectAudioSources;

        public AudioClip ActiveButtonAudioClip;
        public AudioClip DisabledButtonAudioClip;

        /// <summary>
        /// Last values passed to SetEffectsVolume and SetMusicVolume. PlayerPrefs holds the
        /// persisted copy that OnEnable reads back.
        /// </summary>
        public float EffectsVolume;
        public float MusicVolume;

        public bool IsPanicMusicPlaying;

        public List<AudioClip> WhintosserBarkingClips;

        /// <summary>
        /// PlayCivilianSmashAudio indexes this list by episode enum value minus one, so the entries
        /// must follow the episode order.
        /// </summary>
        public List<AudioClip> CivilianSmashAudios;
        /// <summary>
        /// Each of the three lists needs at least three clips, one per map part index 1 to 3, as
        /// read by PlayMapAtmosphereAudio.
        /// </summary>
        public List<AudioClip> Chakra1MapPartsAudioList;
        public List<AudioClip> Chakra2MapPartsAudioList;
        public List<AudioClip> Chakra3MapPartsAudioList;

        #endregion

        #region Classes
        /// <summary>
        /// Each table is a concrete [Serializable] subclass so the inspector can hold it. The three
        /// episode tables share key and value types but stay distinct, backing the first, second
        /// and third level bands of each 40-level block.
        /// </summary>
        [Serializable]
        public class GameAudiosDefinitonDictionary : SerializableDictionary<EpisodeTypes, AudioClip> { }
        [Serializable]
        public class SecondGameAudiosDefinitonDictionary : SerializableDictionary<EpisodeTypes, AudioClip> { }
        [Serializable]
        public class ThirdGameAudiosDefinitonDictionary : SerializableDictionary<EpisodeTypes, AudioClip> { }
        [Serializable]
        public class SpecialButtonAudioDefinitonDictionary : SerializableDictionary<ButtonType, AudioClip> { }
        [Serializable]
        public class SpellAudioDefinitonDictionary : SerializableDictionary<PlayerSpellTypes, AudioClip> { }
        [Serializable]
        public class SkillAudioDefinitonDictionary : SerializableDictionary<PlayerSkillTypes, AudioClip> { }
        [Serializable]
        public class SkillProgressAudioDefinitonDictionary : SerializableDictionary<PlayerSkillTypes, AudioClip> { }
        [Serializable]
        public class ComboAudiosDefinitonDictionary : SerializableDictionary<ComboTypes, AudioClip> { }
        [Serializable]
        public class DroppablesAudiosDefinitonDictionary : SerializableDictionary<PlayerSpellTypes, AudioClip> { }
        /// <summary>
        /// Read through GetInGameEffectAudioClip, which gives null for a type with no entry.
        /// </summary>
        [Serializable]
        public class InGameEffectsAudiosDefinitonDictionary : SerializableDictionary<AudioClipTypes, AudioClip> { }

        #endregion

        #region Game Audios

        [SerializeField] public GameAudiosDefinitonDictionary GameAudios = new GameAudiosDefinitonDictionary();
        [SerializeField] public SecondGameAudiosDefinitonDictionary SecondGameAudios = new SecondGameAudiosDefinitonDictionary();
        [SerializeField] public ThirdGameAudiosDefinitonDictionary ThirdGameAudios = new ThirdGameAudiosDefinitonDictionary();
        [SerializeField] public SpecialButtonAudioDefinitonDictionary SpecialButtonAudios = new SpecialButtonAudioDefinitonDictionary();
        [SerializeField] public SpellAudioDefinitonDictionary SpellAudios = new SpellAudioDefinitonDictionary();
        [SerializeField] public SkillAudioDefinitonDictionary SkillAudios = new SkillAudioDefinitonDictionary();
        [SerializeField] public SkillProgressAudioDefinitonDictionary SkillProgressAudios = new SkillProgressAudioDefinitonDictionary();
        [SerializeField] public ComboAudiosDefinitonDictionary ComboAudios = new ComboAudiosDefinitonDictionary();
        [SerializeField] public DroppablesAudiosDefinitonDictionary DroppablesAudios = new DroppablesAudiosDefinitonDictionary();
        [SerializeField] public InGameEffectsAudiosDefinitonDictionary InGameEffects = new InGameEffectsAudiosDefinitonDictionary();

        #endregion

        #region Tween references

        /// <summary>
        /// Ids of the latest fade-out and fade-in tweens. Every call to FadeOutAudio or FadeInAudio
        /// overwrites them.
        /// </summary>
        private int _fadeOutTween;
        private int _fadeInTween;

        #endregion

        #region Events
        /// <summary>
        /// Static, so subscribers need no reference to an instance. SetEffectsVolume and
        /// SetMusicVolume raise them with the new volume.
        /// </summary>
        public static event Action<float> EffectsVolumeAreChanged;
        public static event Action<float> MusicVolumeAreChanged;
        /// <summary>
        /// The Turn* methods raise these with the status read back from PlayerPrefs, not with any
        /// argument.
        /// </summary>
        public static event Action<MusicStatus> MusicStatusIsChangedEvent;
        public static event Action<EffectStatus> EffectStatusIsChangedEvent;
        #endregion

        #region Private Members
        private int _mapMusicReplayCounter;
        /// <summary>
        /// Starts at 0, so the first PlayMapAtmosphereAudio call with index 1 always passes its
        /// repeat guard.
        /// </summary>
        private int _lastPlayedAtmosphereIndex;
        /// <summary>
        /// Counts completed passes in GameMusicCoroutine. PlayGameMusics and the coroutine's fade
        /// callbacks reset it to 0.
        /// </summary>
        private int _replayCounter;
        /// <summary>
        /// Records which of the first and second tracks GameMusicCoroutine last switched to, so
        /// that it alternates between them.
        /// </summary>
        private bool _isFirstMapMusicPlaying;
        private bool _isSecondMapMusicPlaying;
        private AudioSource _spellAudioSource;
        private AudioSource _panicMusicAudioSource;
        /// <summary>
        /// Reads the PouSmash singleton on every access rather than caching it.
        /// </summary>
        private PouSmash _pouSmash { get { return PouSmash.Instance; } }
        /// <summary>
        /// Written only by the status setters. The getters read PlayerPrefs directly instead.
        /// </summary>
        private EffectStatus _effectStatus;
        private MusicStatus _musicStatus;
        #endregion

        #region Lifecycle
        /// <summary>
        /// Unity runs Awake before OnEnable, so the seven spell sources exist when OnEnable's
        /// MuteEffects and SetEffectsVolume loop over SetEffectsVolume's list. The in-game pool is
        /// left out of those methods and gets its volume set on each use.
        /// </summary>
        private void Awake()
        {
            InGameEffectAudioSources = new List<AudioSource>();
            for (int i = 0; i < 15; i++)
            {
                InGameEffectAudioSources.Add(gameObject.AddComponent<AudioSource>());
            }

            for (int i = 0; i < 7; i++)
            {
                SpellAudioSources.Add(gameObject.AddComponent<AudioSource>());
            }
        }

        private void Start()
        {
        }

        private void OnEnable()
        {
            // Looping lets a single clip keep playing while the survival coroutine holds it for
            // twice its length.
            GameMusicAudioSource.loop = true;

            // Applies the persisted statuses at enable time. The Turn* calls here also fire the
            // status events.
            if (GetEffectStatus() == EffectStatus.Off)
            {
                TurnOffEffects();
            }
            else
            {
                TurnOnEffects();

                // The stored volume is applied only when the channel is on. A channel that is off
                // keeps whatever volume its sources already have.
                SetEffectsVolume(GetEffectsVolume());
            }

            if (GetMusicStatus() == MusicStatus.Off)
            {
                TurnOffMusic();
            }
            else
            {
                TurnOnMusic();

                SetMusicVolume(GetMusicVolume());
            }

            // These subscriptions are paired with the removals in OnDisable, so repeated enable
            // and disable cycles never stack handlers.
            _pouSmash.GalriTroController.AdStarted += GalriTroControllerOnAdStarted;
            _pouSmash.GalriTroController.AdFinished += GalriTroControllerOnAdFinished;
        }



        private void OnDisable()
        {
            _pouSmash.GalriTroController.AdStarted -= GalriTroControllerOnAdStarted;
            _pouSmash.GalriTroController.AdFinished -= GalriTroControllerOnAdFinished;
        }
        #endregion

        #region Audio Controls
        public void PlayCivilianSmashAudio()
        {
            // Unlike most play methods, this one does not check the effects status. Worked index:
            // episode value 1 uses element 0. A value of 0, or one past the list's end, makes the
            // indexer throw.
            CivilianSmashAudioSource.clip = CivilianSmashAudios[(int)_pouSmash.EpisodeController.CurrentEpisode - 1];
            CivilianSmashAudioSource.Play();
        }

        public void PlayConfirmAudio()
        {
            if (EffectsStatus == EffectStatus.Off)
                return;

            ConfirmAudioSource.Play();
        }

        public void PlayDroppableAudio(PlayerSpellTypes spellType, float volume = 1f)
        {
            if (EffectsStatus == EffectStatus.Off)
                return;

            // Bombs always use the dedicated BombAudioSource and ignore the volume argument. Other
            // spell types with no clip are skipped without a sound.
            if (spellType == PlayerSpellTypes.Bomb)
            {
                BombAudioSource.Play();
            }
            else
            {
                if (!DroppablesAudios.ContainsKey(spellType))
                    return;

                DroppableAudioSource.clip = DroppablesAudios[spellType];
                // The caller's volume, 1 by default, is written onto the source on every call.
                DroppableAudioSource.volume = volume;
                DroppableAudioSource.Play();
            }
        }

        public void PlayGameMusic()
        {
            if (MusicStatus == MusicStatus.Off)
                return;

            PlayGameMusics();
        }
        private void PlayGameMusics()
        {
            // An already playing game source makes repeated calls do nothing, so the map teardown
            // and clip choice below run once per start.
            if (GameMusicAudioSource.isPlaying)
                return;

            
            // Leaving the map resets the replay counter and stops the map atmosphere. The main
            // menu source fades to 0 over 2 s and then stops.
            _replayCounter = 0;
            FadeOutorInMapAtmosphereAudios(false);
            FadeOutAudio(MainMenuAudioSource, 2f, 0f, true);
            
            if (GamePanelView.CurrentGameType == GameTypes.Episode)
            {                
                var levelNumber = 0;
                // Bands within each 40-level block, worked: id 3 gives 3 (first table), id 57
                // gives 17 (second table), and id 35 gives 35 while id 80 gives 0 (both third
                // table). A negative id leaves a negative remainder, matches no branch and keeps
                // the previous clip.
                levelNumber = _pouSmash.LevelController.CurrentLevel.id % 40;

                if (levelNumber > 0 && levelNumber <= 15)
                {
                    GameMusicAudioSource.clip = GameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                }
                else if (levelNumber >= 16 && levelNumber <= 30)
                {
                    GameMusicAudioSource.clip = SecondGameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                }
                else if (levelNumber > 30 || levelNumber == 0)
                {
                    GameMusicAudioSource.clip = ThirdGameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                }

                if (!GameMusicAudioSource.isPlaying)
                {
                    GameMusicAudioSource.Play();
                }

                FadeInAudio(GameMusicAudioSource, 2f, 1f);
            }
            else if (GamePanelView.CurrentGameType == GameTypes.Survival)
            {
                if (MusicStatus == MusicStatus.Off)
                {
                    if (SurvivalMusicCoroutine != null)
                    {
                        MELRETRACoroutineController.StopChildCoroutine(SurvivalMusicCoroutine);
                    }
                    _playSurvivalAudio = false;
                    return;
                }

                _playSurvivalAudio = true;
                // In survival, clip choice passes to SurvivalGameMusicCoroutine, run through
                // MELRETRACoroutineController. The handle is kept so that StopGameMusic can end
                // it.
                SurvivalMusicCoroutine = MELRETRACoroutineController.StartChildCoroutine(SurvivalGameMusicCoroutine());
            }

            if (!GameMusicAudioSource.isPlaying)
            {
                GameMusicAudioSource.Play();
            }

            // Runs for both game types. For episodes it repeats the fade-in above, and the 0
            // target applies only when music is off.
            FadeInAudio(GameMusicAudioSource, 2f, MusicStatus == MusicStatus.Off ? 0 : 1);
        }

        /// <summary>
        /// Handle of the running survival rotation. It stays null until survival music first
        /// starts.
        /// </summary>
        public Coroutine SurvivalMusicCoroutine;
        /// <summary>
        /// Loop flag for the rotation. Only the music-off path in PlayGameMusics clears it, whereas
        /// StopSurvivalMusicCoroutine stops the coroutine directly.
        /// </summary>
        private bool _playSurvivalAudio;
        /// <summary>
        /// Rotates the episode's three clips. Each fades in over 3 s and is held for twice its clip
        /// length, then a 3 s fade-out hands over to the next. Example: a 60 s first clip, looping,
        /// sounds for 120 s before the switch. If the source is idle or at volume 0.03 or less,
        /// FadeOutAudio runs the swap callback at once.
        /// </summary>
        IEnumerator SurvivalGameMusicCoroutine()
        {
            while (_playSurvivalAudio)
            {
                var firstAudioClip = GameAudios[_pouSmash.EpisodeController.CurrentEpisode];

                if (GameMusicAudioSource.isPlaying)
                {
                    FadeOutAudio(GameMusicAudioSource, 3f, 0f, callback: () =>
                    {
                        // The clip is swapped only after the fade-out completes, so the change is
                        // never heard at full volume.
                        GameMusicAudioSource.clip = firstAudioClip;
                        FadeInAudio(GameMusicAudioSource, 3f, 1f);
                    });
                }
                else
                {
                    GameMusicAudioSource.clip = firstAudioClip;
                    FadeInAudio(GameMusicAudioSource, 3f, 1f);
                }

                // The wait counts from this point, so the 3 s fade-in is part of the held time.
                yield return new WaitForSeconds(firstAudioClip.length * 2);

                var secondAudioClip = SecondGameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                FadeOutAudio(GameMusicAudioSource, 3f, 0f, callback: () =>
                {
                    GameMusicAudioSource.clip = secondAudioClip;
                    FadeInAudio(GameMusicAudioSource, 3f, 1f);
                });
                yield return new WaitForSeconds(secondAudioClip.length * 2);

                var thirdAudioClip = ThirdGameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                FadeOutAudio(GameMusicAudioSource, 3f, 0f, callback: () =>
                {
                    GameMusicAudioSource.clip = thirdAudioClip;
                    FadeInAudio(GameMusicAudioSource, 3f, 1f);
                });
                yield return new WaitForSeconds(thirdAudioClip.length * 2);
            }
        }

        /// <summary>
        /// Expects SurvivalMusicCoroutine to be set. StopGameMusic checks it for null before
        /// calling.
        /// </summary>
        public void StopSurvivalMusicCoroutine()
        {
            MELRETRACoroutineController.StopChildCoroutine(SurvivalMusicCoroutine);
        }

        /// <summary>
        /// Map-music loop. It first silences the map sounds. Each pass then plays the current clip,
        /// waits until 2 s before its end and increments _replayCounter. After every second pass it
        /// fades out and swaps between the episode's first and second tracks, resetting the counter
        /// in the fade callback. The loop ends once the source is no longer playing.
        /// </summary>
        IEnumerator GameMusicCoroutine()
        {
            if (MapGeneralAudioSource.isPlaying)
            {
                FadeOutAudio(MapGeneralAudioSource, 0.05f, 0);
                MapPart1AudioSource.volume = 0f;
                MapPart2AudioSource.volume = 0f;
                MapPart3AudioSource.volume = 0f;
            }

            do
            {
                // The three tests together mean a positive, even counter, such as 2 or 4.
                if (_replayCounter > 0 && _replayCounter % 2 == 0 && _replayCounter != 0)
                {
                    if (!_isSecondMapMusicPlaying)
                    {
                        FadeOutAudio(GameMusicAudioSource, 2f, 0f, callback: () =>
                        {
                            if (SecondGameAudios.ContainsKey(_pouSmash.EpisodeController.CurrentEpisode))
                            {
                                GameMusicAudioSource.clip = SecondGameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                            }
                            _replayCounter = 0;

                        });

                        _isFirstMapMusicPlaying = false;
                        _isSecondMapMusicPlaying = true;
                    }
                    else if (!_isFirstMapMusicPlaying)
                    {
                        FadeOutAudio(GameMusicAudioSource, 2f, 0f, callback: () =>
                        {
                            if (GameAudios.ContainsKey(_pouSmash.EpisodeController.CurrentEpisode))
                            {
                                Debug.LogError("First Music Play");
                                GameMusicAudioSource.clip = GameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                            }
                            _replayCounter = 0;
                        });

                        _isFirstMapMusicPlaying = true;
                        _isSecondMapMusicPlaying = false;
                    }
                }

                if (_replayCounter > 0)
                {
                    yield return new WaitForSeconds(2f);
                }

                // Falls back to the first track when no clip has been assigned yet, so the length
                // read below has a clip to use.
                if (GameMusicAudioSource.clip == null)
                {
                    GameMusicAudioSource.clip = GameAudios[_pouSmash.EpisodeController.CurrentEpisode];
                }

                if (!GameMusicAudioSource.isPlaying)
                {
                    GameMusicAudioSource.Play();
                }
                FadeInAudio(GameMusicAudioSource, 2f);

                // Waking 2 s before the end leaves room for the 2 s fade-out on the next pass.
                yield return new WaitForSeconds(GameMusicAudioSource.clip.length - 2f);
                _replayCounter++;

            } while (GameMusicAudioSource.isPlaying);
        }

        /// <summary>
        /// Starting at volume 0 lets the fade rise from silence. With music off, the source keeps
        /// playing but stays muted at volume 0.
        /// </summary>
        public void PlayMainMenuMusic()
        {
            if (!MainMenuAudioSource.isPlaying)
            {
                MainMenuAudioSource.Play();
                MainMenuAudioSource.volume = 0f;
            }

            if (MusicStatus == MusicStatus.Off)
            {
                MainMenuAudioSource.mute = true;
            }
            else
            {
                MainMenuAudioSource.mute = false;
                // FadeInAudio tweens only from below 0.9, so a source already louder than that
                // keeps its volume instead of dropping to 0.8.
                FadeInAudio(MainMenuAudioSource, 0.1f, 0.8f);
            }
        }

        public void StopMainMenuMusic()
        {
            MainMenuAudioSource.Stop();
        }

        /// <summary>
        /// Reuses the main menu source for the map at a lower level. Worked with the default 0.4: a
        /// source at 0.8 fades down to 0.4 through FadeOutAudio without stopping, and one at 0.3
        /// fades up to 0.4. A freshly started source begins at the target. Afterwards atmosphere
        /// part 1 starts if the episode controller is active.
        /// </summary>
        public void PlayMapAudio(float volume = 0.4f)
        {
            if (!MainMenuAudioSource.isPlaying)
            {
                MainMenuAudioSource.Play();
                MainMenuAudioSource.volume = volume;
            }

            if (MainMenuAudioSource.volume > 0.5f)
            {
                FadeOutAudio(MainMenuAudioSource, 1f, volume, false);
            }
            else
            {
                FadeInAudio(MainMenuAudioSource, 1f, volume);
            }
            
            FadeOutorInMapAtmosphereAudios(true);
        }
        /// <summary>
        /// Crossfades the three map part sources: the one for partIndex rises to 0.8 over 3 s and
        /// the others fade to 0 over 2 s without stopping. Once part 1 has started, it keeps
        /// playing at volume 0 after a switch. The repeat guard then depends on the index alone,
        /// until FadeOutorInMapAtmosphereAudios(false) stops the parts.
        /// </summary>
        public void PlayMapAtmosphereAudio(int partIndex)
        {
            if (partIndex == _lastPlayedAtmosphereIndex
                && MapPart1AudioSource.isPlaying)
            {
                return;
            }

            // The current episode must be one of the three Chakra values with three listed clips.
            // Any other episode leaves this list empty, and the indexing below throws.
            var currentMapParts = new List<AudioClip>();
            switch (_pouSmash.EpisodeController.CurrentEpisode)
            {
                case EpisodeTypes.Chakra1:
                    currentMapParts = Chakra1MapPartsAudioList;
                    break;
                case EpisodeTypes.Chakra2:
                    currentMapParts = Chakra2MapPartsAudioList;
                    break;
                case EpisodeTypes.Chakra3:
                    currentMapParts = Chakra3MapPartsAudioList;
                    break;
                default:
                    break;
            }

            _lastPlayedAtmosphereIndex = partIndex;

            switch (partIndex)
            {
                case 1:
                    // Parts 2 and 3 are started first because FadeOutAudio ignores sources that
                    // are not playing. Once they play, they can be faded to silence.
                    if (!MapPart2AudioSource.isPlaying)
                        MapPart2AudioSource.Play();

                    if (!MapPart3AudioSource.isPlaying)
                        MapPart3AudioSource.Play();

                    if (currentMapParts[0] != null)
                    {
                        MapPart1AudioSource.clip = currentMapParts[0];
                        MapPart1AudioSource.Play();
                    }
                    FadeOutAudio(MapPart2AudioSource, 2);
                    FadeOutAudio(MapPart3AudioSource, 2);
                    // FadeInAudio does nothing while music is off, so in that state the chosen
                    // part keeps its current volume.
                    FadeInAudio(MapPart1AudioSource, 3, 0.8f);
                    break;
                case 2:
                    if (currentMapParts[1] != null)
                    {
                        // Sets the starting point of the fade: 0.6 for Chakra2 and 1 otherwise.
                        // FadeInAudio only tweens from below 0.9, so a start of 1 stays at 1
                        // rather than moving to 0.8.
                        MapPart2AudioSource.volume = _pouSmash.EpisodeController.CurrentEpisode == EpisodeTypes.Chakra2 ? 0.6f : 1;
                        MapPart2AudioSource.clip = currentMapParts[1];
                        MapPart2AudioSource.Play();
                    }
                    FadeOutAudio(MapPart1AudioSource, 2);
                    FadeOutAudio(MapPart3AudioSource, 2);
                    FadeInAudio(MapPart2AudioSource, 3, 0.8f);
                    break;
                case 3:
                    if (currentMapParts[2] != null)
                    {
                        MapPart3AudioSource.clip = currentMapParts[2];
                        MapPart3AudioSource.Play();
                    }

                    FadeOutAudio(MapPart1AudioSource, 2);
                    FadeOutAudio(MapPart2AudioSource, 2);
                    FadeInAudio(MapPart3AudioSource, 3, 0.8f);
                    break;
                default:
                    break;
            }
            // Mute is reapplied after every switch to match the effects status, since the Play
            // calls above leave it as it was.
            MapPart1AudioSource.mute = EffectsStatus == EffectStatus.Off;
            MapPart2AudioSource.mute = EffectsStatus == EffectStatus.Off;
            MapPart3AudioSource.mute = EffectsStatus == EffectStatus.Off;
        }

        public void PlayComboAudios(ComboTypes comboType)
        {
            // Skips combo types with no clip, and every combo while effects are off.
            if (!ComboAudios.ContainsKey(comboType) || GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }
            ComboAudioSource.clip = ComboAudios[comboType];
            ComboAudioSource.Play();
        }

        public void PlayCommonButtonAudio()
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }
            CommonButtonAudioSource.Play();
        }

        public void PlaySpecialButtonAudio(ButtonType buttonType)
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }

            if (SpecialButtonAudios.ContainsKey(buttonType))
            {
                SpecialButtonsAudioSource.clip = SpecialButtonAudios[buttonType];
                SpecialButtonsAudioSource.Play();
            }
        }

        public void PlaySpellAudio(PlayerSpellTypes spellType)
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }

            if (spellType == PlayerSpellTypes.Bomb)
            {
                BombAudioSource.Play();
            }
            else
            {
                // Non-bomb spells take a pooled source so that overlapping spells do not cut each
                // other off.
                if (SpellAudios.ContainsKey(spellType))
                {
                    var availableAudioSource = FindAvailableSpellAudioSource();
                    availableAudioSource.clip = SpellAudios[spellType];
                    availableAudioSource.Play();
                }
            }
        }

        public void PlaySkillAudio(PlayerSkillTypes skillType)
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }

            if (SkillAudios.ContainsKey(skillType))
            {
                SkillAudioSource.clip = SkillAudios[skillType];
                SkillAudioSource.Play();
            }
        }

        public void PlaySkillProgressAudio(PlayerSkillTypes skillType, bool isLoop)
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }

            if (SkillProgressAudios.ContainsKey(skillType))
            {
                SkillProgressAudioSource.clip = SkillProgressAudios[skillType];
                SkillProgressAudioSource.volume = 1;
                // A looping progress sound keeps going until StopSkillProgressAudio is called or
                // another clip is played on this source.
                SkillProgressAudioSource.loop = isLoop;
                SkillProgressAudioSource.Play();
            }
        }

        public void StopSkillProgressAudio()
        {
            if (SkillProgressAudioSource != null)
            {
                SkillProgressAudioSource.Stop();
            }
        }

        public void StopGameMusic(bool forceStop = false)
        {
            if (!forceStop)
            {
                // Stop is passed as the fade callback, so the source stops after the 1 s fade. A
                // source already idle, or at volume 0.03 or less, stops at once.
                FadeOutAudio(GameMusicAudioSource, 1f, 0f, callback: GameMusicAudioSource.Stop);
            }
            else
            {
                GameMusicAudioSource.Stop();
            }

            // Also ends the survival rotation. Left running, its next swap would fade the music
            // back in.
            if (SurvivalMusicCoroutine != null)
            {
                StopSurvivalMusicCoroutine();
            }
        }

        public void StopChakraAudio()
        {
        }
        /// <summary>
        /// Only mutes or unmutes sources. Saving the status is the property setter's job, so the ad
        /// handlers can pass false to silence audio without changing the saved choice.
        /// </summary>
        private void TurnOnEffects(bool fireEffectStatusChangedEvent = true)
        {
            MuteEffects(false);

            if (!fireEffectStatusChangedEvent)
            {
                return;
            }

            if (EffectStatusIsChangedEvent != null)
            {
                EffectStatusIsChangedEvent(EffectsStatus);
            }
        }

        private void TurnOffEffects(bool fireEffectStatusChangedEvent = true)
        {
            MuteEffects(true);

            if (!fireEffectStatusChangedEvent)
            {
                return;
            }

            if (EffectStatusIsChangedEvent != null)
            {
                EffectStatusIsChangedEvent(EffectsStatus);
            }

        }

        /// <summary>
        /// Like TurnOnEffects, this neither reads nor writes the saved status. Unmuting also
        /// restarts the map atmosphere through MuteMusics.
        /// </summary>
        public void TurnOnMusic(bool fireMusicStatusChangedEvent = true)
        {
            MuteMusics(false);

            if (!fireMusicStatusChangedEvent)
            {
                return;
            }

            if (MusicStatusIsChangedEvent != null)
            {
                MusicStatusIsChangedEvent(MusicStatus);
            }
        }

        public void TurnOffMusic(bool fireMusicStatusChangedEvent = true)
        {
            MuteMusics(true);

            if (!fireMusicStatusChangedEvent)
            {
                return;
            }

            if (MusicStatusIsChangedEvent != null)
            {
                MusicStatusIsChangedEvent(MusicStatus);
            }

        }

        #endregion

        #region Other Audio Controls

        /// <summary>
        /// Only the Sound and Music values are handled here and in StopAudio and SetVoiceVolume.
        /// Any other VoiceTypes value does nothing.
        /// </summary>
        public void PauseAudio(VoiceTypes voiceType)
        {
            switch (voiceType)
            {
                case VoiceTypes.Sound:
                    SoundAudioSource.Pause();
                    break;
                case VoiceTypes.Music:
                    GameMusicAudioSource.Pause();
                    break;
            }
        }

        public void StopAudio(VoiceTypes voiceType)
        {
            switch (voiceType)
            {
                case VoiceTypes.Sound:
                    SoundAudioSource.Stop();
                    break;
                case VoiceTypes.Music:
                    GameMusicAudioSource.Stop();
                    break;
            }
        }

        /// <summary>
        /// A later fade or SetMusicVolume call overwrites the volume set here.
        /// </summary>
        public void SetVoiceVolume(VoiceTypes voiceType, float value)
        {
            switch (voiceType)
            {
                case VoiceTypes.Sound:
                    SoundAudioSource.volume = value;
                    break;
                case VoiceTypes.Music:
                    GameMusicAudioSource.volume = value;
                    break;
            }
        }

        /// <summary>
        /// Fades a source up from its current volume with an ease-in sine tween. Nothing happens
        /// while music is off, whatever source is passed, effect sources such as the map parts
        /// included. An idle source is first set to 0 and started. The tween runs only below 0.9:
        /// with target 0.8, a source at 0.95 stays at 0.95, and one at 0.5 rises to 0.8 over
        /// fadeTime seconds.
        /// </summary>
        public void FadeInAudio(AudioSource fadeInAudioSource, float fadeTime = 0.05f, float volume = 1)
        {
            if (MusicStatus == MusicStatus.Off)
                return;

            if (!fadeInAudioSource.isPlaying)
            {
                fadeInAudioSource.volume = 0;
                fadeInAudioSource.Play();
            }

            if (fadeInAudioSource != null && fadeInAudioSource.volume < 0.9f)
            {
                fadeInAudioSource.mute = false;
                // The tween is tied to this GameObject and writes the volume on each update
                // through the closure.
                _fadeInTween = LeanTween.value(gameObject, val => fadeInAudioSource.volume = val, fadeInAudioSource.volume, volume, fadeTime).setEase(LeanTweenType.easeInSine).id;
            }
        }

        /// <summary>
        /// Fades a playing source from its volume to the target with an ease-out cubic tween,
        /// optionally stopping it at the end, and then runs callback. An idle source, or one at
        /// volume 0.03 or less, gets no tween and no Stop, even with stopEndOfFading, and the
        /// callback runs immediately and synchronously. Example: at 0.8 with a 2 s fade, the
        /// callback runs after 2 s, while at 0.02 it runs right away.
        /// </summary>
        public void FadeOutAudio(AudioSource fadeoutAudioSource, float fadeTime = 0.05f, float volume = 0, bool stopEndOfFading = false, Action callback = null)
        {
            if (fadeoutAudioSource != null && (fadeoutAudioSource.isPlaying && fadeoutAudioSource.volume > 0.03f))
            {

                if (!stopEndOfFading)
                {
                    _fadeOutTween = LeanTween.value(gameObject,
                        val => fadeoutAudioSource.volume = val,
                        fadeoutAudioSource.volume, volume, fadeTime).setEase(LeanTweenType.easeOutCubic)
                            .setOnComplete(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }).id;
                }
                else
                {
                    _fadeOutTween = LeanTween.value(gameObject,
                        val => fadeoutAudioSource.volume = val,
                        fadeoutAudioSource.volume, volume, fadeTime).setEase(LeanTweenType.easeOutCubic)
                            .setOnComplete(() =>
                            {
                                fadeoutAudioSource.Stop();
                                if (callback != null)
                                {
                                    callback();
                                }
                            }).id;
                }
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// With true, only part 1 is replayed, and only while the episode controller's GameObject
        /// is active in the hierarchy. With false, all three parts stop outright, so a later
        /// crossfade starts them from their previous volumes.
        /// </summary>
        public void FadeOutorInMapAtmosphereAudios(bool fadeIn)
        {
            if (fadeIn)
            {
                if (_pouSmash.EpisodeController.gameObject.activeInHierarchy)
                {
                    PlayMapAtmosphereAudio(1);
                }
            }
            else
            {
                MapPart1AudioSource.Stop();
                MapPart2AudioSource.Stop();
                MapPart3AudioSource.Stop();
            }

        }

        /// <summary>
        /// Covers the music sources only. The map parts are effects, but their playback is tied to
        /// music here: unmuting restarts atmosphere part 1 and muting stops all parts.
        /// </summary>
        public void MuteMusics(bool isMuted)
        {
            GameMusicAudioSource.mute = isMuted;
            SoundAudioSource.mute = isMuted;
            MainMenuAudioSource.mute = isMuted;
            MapGeneralAudioSource.mute = isMuted;
            FadeOutorInMapAtmosphereAudios(!isMuted);
        }

        /// <summary>
        /// The in-game pool and the combo, droppable, bomb, confirm and civilian sources are not
        /// listed. Their silence depends on the EffectsStatus checks in their play methods, where
        /// those exist.
        /// </summary>
        public void MuteEffects(bool isMuted)
        {
            CommonButtonAudioSource.mute = isMuted;
            SpecialButtonsAudioSource.mute = isMuted;
            SkillAudioSource.mute = isMuted;
            MapPart1AudioSource.mute = isMuted;
            MapPart2AudioSource.mute = isMuted;
            MapPart3AudioSource.mute = isMuted;

            for (int i = 0; i < SpellAudioSources.Count; i++)
            {
                SpellAudioSources[i].mute = isMuted;
            }
        }

        /// <summary>
        /// Sets every music source straight to the value with no fade, saves it under "MusicVolume"
        /// and raises MusicVolumeAreChanged.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            MusicVolume = volume;

            GameMusicAudioSource.volume = MusicVolume;
            SoundAudioSource.volume = MusicVolume;
            MainMenuAudioSource.volume = MusicVolume;
            MapGeneralAudioSource.volume = MusicVolume;

            PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
            FireMusicVolumeAreChangedEvent(MusicVolume);
        }

        /// <summary>
        /// The map parts get the effects volume minus TempConstants.MAP_ATMOSPHERE_AUDIO_VOLUME,
        /// which keeps the atmosphere below the other effects by that fixed offset. The spell pool
        /// follows the effects volume, but the in-game pool does not. The value is saved under
        /// "EffectsVolume".
        /// </summary>
        public void SetEffectsVolume(float volume)
        {
            EffectsVolume = volume;

            CommonButtonAudioSource.volume = EffectsVolume;
            SpecialButtonsAudioSource.volume = EffectsVolume;
            SkillAudioSource.volume = EffectsVolume;

            MapPart1AudioSource.volume = MapPart1AudioSource.volume >= 0 ? EffectsVolume - TempConstants.MAP_ATMOSPHERE_AUDIO_VOLUME : 0;
            MapPart2AudioSource.volume = MapPart2AudioSource.volume >= 0 ? EffectsVolume - TempConstants.MAP_ATMOSPHERE_AUDIO_VOLUME : 0;
            MapPart3AudioSource.volume = MapPart3AudioSource.volume >= 0 ? EffectsVolume - TempConstants.MAP_ATMOSPHERE_AUDIO_VOLUME : 0;

            for (int i = 0; i < SpellAudioSources.Count; i++)
            {
                SpellAudioSources[i].volume = EffectsVolume;
            }
            PlayerPrefs.SetFloat("EffectsVolume", EffectsVolume);
            FireEffectsVolumeAreChangedEvent(EffectsVolume);
        }

        /// <summary>
        /// Only a successful ad start silences audio. Music and effects are muted without firing
        /// events or touching PlayerPrefs, and the map atmosphere is stopped.
        /// </summary>
        private void GalriTroControllerOnAdStarted(AdTypes adTypes, bool isSuccessful, MediationTypes mediationType)
        {
            if (!isSuccessful)
                return;

            TurnOffMusic(false);
            TurnOffEffects(false);
            FadeOutorInMapAtmosphereAudios(false);
        }

        /// <summary>
        /// Restores only the channels whose saved status is On, so a player's Off choice survives
        /// the ad. The atmosphere restarts whatever the effects status, and PlayMapAtmosphereAudio
        /// then mutes it if effects are off.
        /// </summary>
        private void GalriTroControllerOnAdFinished(AdTypes adTypes, bool isSuccessful, MediationTypes mediationType)
        {
            if (!isSuccessful)
                return;

            if (MusicStatus == MusicStatus.On)
                TurnOnMusic(false);
            if (EffectsStatus == EffectStatus.On)
                TurnOnEffects(false);
            FadeOutorInMapAtmosphereAudios(true);
        }

        /// <summary>
        /// While music is on, a stored 0 is read as full volume, and so is a missing key, since
        /// GetFloat without a default also returns 0. Otherwise the stored value is returned, with
        /// 1 as the default. Worked: stored 0.3 gives 0.3, stored 0 with music on gives 1, and
        /// stored 0 with music off gives 0.
        /// </summary>
        public float GetMusicVolume()
        {
            if (MusicStatus == MusicStatus.On && PlayerPrefs.GetFloat("MusicVolume") == 0)
            {
                return 1;
            }
            return PlayerPrefs.GetFloat("MusicVolume", 1);
        }

        public float GetEffectsVolume()
        {
            return PlayerPrefs.GetFloat("EffectsVolume", 1);
        }

        /// <summary>
        /// A missing key defaults to On, here and in GetEffectStatus.
        /// </summary>
        public MusicStatus GetMusicStatus()
        {
            return (MusicStatus)PlayerPrefs.GetInt("MusicStatus", (int)MusicStatus.On);
        }

        public EffectStatus GetEffectStatus()
        {
            return (EffectStatus)PlayerPrefs.GetInt("EffectStatus", (int)EffectStatus.On);
        }

        private void FireEffectsVolumeAreChangedEvent(float volume)
        {
            if (EffectsVolumeAreChanged != null)
            {
                EffectsVolumeAreChanged(volume);
            }
        }

        /// <summary>
        /// The getter always reads PlayerPrefs. The setter saves first and then applies the mute,
        /// so the event fired by TurnOnEffects or TurnOffEffects already reports the new value.
        /// </summary>
        public EffectStatus EffectsStatus
        {
            get { return (EffectStatus)(PlayerPrefs.GetInt("EffectStatus", (int)EffectStatus.On)); }
            set
            {
                _effectStatus = value;
                PlayerPrefs.SetInt("EffectStatus", (int)value);
                Debug.LogError("EFFECT STATUSSSSS  ::: " + _effectStatus);

                if (_effectStatus == EffectStatus.On)
                {
                    TurnOnEffects(fireEffectStatusChangedEvent: true);
                }
                else
                {
                    TurnOffEffects(fireEffectStatusChangedEvent: true);
                }
            }
        }
        /// <summary>
        /// Same order as EffectsStatus: the value is saved before TurnOnMusic or TurnOffMusic runs,
        /// so their event reports the new status.
        /// </summary>
        public MusicStatus MusicStatus
        {
            get { return (MusicStatus)PlayerPrefs.GetInt("MusicStatus", (int)MusicStatus.On); }
            set
            {
                _musicStatus = value;
                PlayerPrefs.SetInt("MusicStatus", (int)value);
                Debug.LogError("MUSIC STATUSSSSS  ::: " + _musicStatus);

                if (_musicStatus == MusicStatus.On)
                {
                    TurnOnMusic(fireMusicStatusChangedEvent: true);
                }
                else
                {
                    TurnOffMusic(fireMusicStatusChangedEvent: true);
                }
            }
        }


        private void FireMusicVolumeAreChangedEvent(float volume)
        {
            if (MusicVolumeAreChanged != null)
            {
                MusicVolumeAreChanged(volume);
            }
        }
        #endregion

        #region Audio In Game Controller
        /// <summary>
        /// Effects-gated helper for sources owned by the caller. It resets volume to 1 and sets
        /// clip and loop, but starts playback only when the source is idle. The delay goes to
        /// AudioSource.Play(ulong), which counts it in samples rather than seconds.
        /// </summary>
        public void PlayAudio(AudioSource audioSource, AudioClip audioClip, ulong delay = 0, bool isLoop = false)
        {
            if (EffectsStatus == EffectStatus.Off)
            {
                return;
            }
            audioSource.clip = audioClip;
            audioSource.volume = 1;
            audioSource.loop = isLoop;

            if (!audioSource.isPlaying)
                audioSource.Play(delay);
        }

        public void StopAudio(AudioSource audioSource)
        {
            audioSource.Stop();
        }

        public AudioClip GetInGameEffectAudioClip(AudioClipTypes audioClipType)
        {
            if (InGameEffects.ContainsKey(audioClipType))
            {
                return InGameEffects[audioClipType];
            }

            return null;
        }

        /// <summary>
        /// Scans the whole pool and keeps the last idle source it finds, not the first. When every
        /// source is busy, a new AudioSource is added to the GameObject and the pool, so the pool
        /// grows with peak overlap and never shrinks. The new source keeps Unity's default volume
        /// and mute until the next SetEffectsVolume or MuteEffects call.
        /// </summary>
        private AudioSource FindAvailableSpellAudioSource()
        {
            // Reset on every call so a source from an earlier call is never returned by mistake.
            _spellAudioSource = null;
            foreach (var item in SpellAudioSources)
            {
                if (!item.isPlaying)
                {
                    _spellAudioSource = item;
                }
            }

            if (_spellAudioSource == null)
            {
                _spellAudioSource = gameObject.AddComponent<AudioSource>();
                SpellAudioSources.Add(_spellAudioSource);
            }

            return _spellAudioSource;
        }

        /// <summary>
        /// Returns the first idle in-game source, or else adds a new one to the GameObject and the
        /// pool. Callers set clip, loop, volume and playOnAwake on each use.
        /// </summary>
        public AudioSource FindAvailableInGameAudioSource()
        {
            AudioSource availableAudioSource = null;
            for (int i = 0; i < InGameEffectAudioSources.Count; i++)
            {
                if (!InGameEffectAudioSources[i].isPlaying)
                {
                    availableAudioSource = InGameEffectAudioSources[i];
                    return availableAudioSource;
                }
            }

            if (availableAudioSource == null)
            {
                availableAudioSource = gameObject.AddComponent<AudioSource>();
                InGameEffectAudioSources.Add(availableAudioSource);
                return availableAudioSource;
            }

            return null;
        }

        /// <summary>
        /// starId picks the AudioClipTypes member by name, so 2 gives VictoryScreenStar2.
        /// Enum.Parse throws ArgumentException when no member has that name, and a type with no
        /// dictionary entry leaves the clip null. The status and the pooled source come through
        /// _pouSmash.AudioController.
        /// </summary>
        public void PlayVictoryStarAudio(int starId, ulong delay = 0)
        {
            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.Off)
            {
                return;
            }
            var audioClipType = (AudioClipTypes)Enum.Parse(typeof(AudioClipTypes), string.Format("VictoryScreenStar{0}", starId));
            var audioClip = GetInGameEffectAudioClip(audioClipType);
            var availableAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            availableAudioSource.loop = false;
            availableAudioSource.clip = audioClip;
            availableAudioSource.volume = 1;
            availableAudioSource.playOnAwake = false;
            availableAudioSource.Play(delay);
        }

        public void PlayVictoryCountAudio()
        {
            if (_pouSmash.AudioController.EffectsStatus == EffectStatus.Off)
            {
                return;
            }
            var audioClip = GetInGameEffectAudioClip(AudioClipTypes.VictoryScreenCount);
            var availableAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            availableAudioSource.loop = false;
            availableAudioSource.clip = audioClip;
            availableAudioSource.volume = 1;
            availableAudioSource.playOnAwake = false;
            availableAudioSource.Play();
        }

        /// <summary>
        /// Pattern shared by the one-shot methods below: check the effects status, fetch the clip
        /// by type, take a free pooled source, reset loop, volume and playOnAwake, then play. A
        /// type with no clip assigns a null clip.
        /// </summary>
        public void PlayInGameAudio(AudioClipTypes audioClipType)
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }

            var audioClip = GetInGameEffectAudioClip(audioClipType);
            var inGameAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            inGameAudioSource.playOnAwake = false;
            inGameAudioSource.clip = audioClip;
            inGameAudioSource.loop = false;
            inGameAudioSource.volume = 1;
            inGameAudioSource.Play();
        }

        public void PlayUnlockAudio()
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }

            var unlockAudioClip = GetInGameEffectAudioClip(AudioClipTypes.Unlock);
            var inGameAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            inGameAudioSource.playOnAwake = false;
            inGameAudioSource.clip = unlockAudioClip;
            inGameAudioSource.loop = false;
            inGameAudioSource.volume = 1;
            inGameAudioSource.Play();
        }

        public void PlayWaveProgressAudio(bool isLastWave)
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }
            var waveProgressAudioClip = GetInGameEffectAudioClip(isLastWave ? AudioClipTypes.WaveProgressFinish : AudioClipTypes.WaveProgressSingle);
            var inGameAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            inGameAudioSource.playOnAwake = false;
            inGameAudioSource.clip = waveProgressAudioClip;
            inGameAudioSource.loop = false;
            inGameAudioSource.volume = 1;
            inGameAudioSource.Play();
        }

        public void PlayCloudOpenAudio()
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }
            var cloudEffectsOpenAudioClip = GetInGameEffectAudioClip(AudioClipTypes.CloudEffectsOpen);
            var inGameAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            inGameAudioSource.playOnAwake = false;
            inGameAudioSource.clip = cloudEffectsOpenAudioClip;
            inGameAudioSource.loop = false;
            inGameAudioSource.volume = 1;
            inGameAudioSource.Play();
        }

        /// <summary>
        /// The conditional's assignment folds counts of 3 or more down to 2. Worked: 1 gives
        /// CountDown1, while 2 and 5 both give CountDown2, and 0 gives CountDown0. A negative count
        /// such as -1 builds "CountDown-1", which cannot name an enum member, so Enum.Parse throws.
        /// </summary>
        public void PlayCountDownAudio(int countNumber)
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }

            var audioClipType =
                (AudioClipTypes)Enum.Parse(typeof(AudioClipTypes),
                    string.Format("CountDown{0}", countNumber < 3 ? countNumber : countNumber = 2));
            var audioClip = GetInGameEffectAudioClip(audioClipType);
            var inGameAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();

            inGameAudioSource.playOnAwake = false;
            inGameAudioSource.clip = audioClip;
            inGameAudioSource.loop = false;
            inGameAudioSource.volume = 1;
            inGameAudioSource.Play();
        }

        public void PlayNotifAudio()
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }
            var achievementNotifAudioClip = GetInGameEffectAudioClip(AudioClipTypes.AchievementNotif);
            var inGameAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            inGameAudioSource.playOnAwake = false;
            inGameAudioSource.clip = achievementNotifAudioClip;
            inGameAudioSource.loop = false;
            inGameAudioSource.volume = 1;
            inGameAudioSource.Play();
        }

        public void PlayEnemyHitAuraAudio()
        {
            if (GetEffectStatus() == EffectStatus.Off)
            {
                return;
            }
            var enemyHitAuraAudioClip = GetInGameEffectAudioClip(AudioClipTypes.EnemyHitAura);
            var inGameAudioSource = _pouSmash.AudioController.FindAvailableInGameAudioSource();
            inGameAudioSource.playOnAwake = false;
            inGameAudioSource.clip = enemyHitAuraAudioClip;
            inGameAudioSource.loop = false;
            inGameAudioSource.volume = 1;
            inGameAudioSource.Play();
        }

        public void PlayCivilianRescueAudio()
        {
        }

        public void PlayPanicMusic()
        {
        }

        /// <summary>
        /// Stops the panic source only when the field is non-null.
        /// </summary>
        public void StopPanicMusic()
        {
            if (_panicMusicAudioSource != null)
            {
                Debug.LogError("StopPanicMusic");
                _panicMusicAudioSource.Stop();
            }
        }
        #endregion

        #region Controller

        /// <summary>
        /// Random.Range(int, int) excludes its maximum, so chance runs from 1 to 99 and a bark
        /// happens for 10 of those 99 values, about 10%. The second draw is 1 or 2, choosing either
        /// of the first two clips with equal odds, so WhintosserBarkingClips needs at least two
        /// entries. The source is created and its clip set even when effects are off; only Play
        /// checks the status.
        /// </summary>
        public void PlayWhintosserBarkingAudioClip()
        {
            var chance = UnityEngine.Random.Range(1,100);

            if(chance <= 10)
            { 
                if (WhintosserBarkingAudioSource == null)
                {
                    WhintosserBarkingAudioSource = gameObject.AddComponent<AudioSource>();
                    WhintosserBarkingAudioSource.playOnAwake = false;
                    WhintosserBarkingAudioSource.volume = 0.8f;
                    WhintosserBarkingAudioSource.loop = false;
                }

                var randomValue = UnityEngine.Random.Range(1,3);

                WhintosserBarkingAudioSource.clip = randomValue == 1 
                                        ? WhintosserBarkingClips[0] 
                                        : WhintosserBarkingClips[1];

                if (EffectsStatus == EffectStatus.On)
                {
                    WhintosserBarkingAudioSource.Play();
                }
            }
        }
        #endregion
    }
}
