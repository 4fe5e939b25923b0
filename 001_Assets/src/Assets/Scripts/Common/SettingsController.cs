/*
 * Holds sound and music volumes, saves each to PlayerPrefs keyed by the enum value's name, and
 * pushes every change to the audio controller. LoadAllSettingsValues must run first, since it
 * stores the PouSmash reference both setters use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
    public class SettingsController : MonoBehaviour
    {
        #region Variables

        private float _soundValue;
        private float _musicValue;
        public Text TextSoundValue;
        public Text TextMusicValue;
        /// <summary>
        /// Null until LoadAllSettingsValues runs.
        /// </summary>
        private PouSmash _pouSmash;

        #endregion

        #region Controll Voice

        public float SoundValue
        {
            get => _soundValue;
            set
            {
                _soundValue = value;
                _pouSmash.AudioController.SetVoiceVolume(VoiceTypes.Sound, _soundValue);
            }
        }

        public float MusicValue
        {
            get => _musicValue;
            set
            {
                _musicValue = value;
                _pouSmash.AudioController.SetVoiceVolume(VoiceTypes.Music, _musicValue);
            }
        }

        /// <summary>
        /// Applies the value through the matching setter, then saves it; other enum values are
        /// saved but not applied.
        /// </summary>
        public void VoiceValueChanged(VoiceTypes voiceType, float value)
        {
            switch (voiceType)
            {
                case VoiceTypes.Sound:
                    SoundValue = value;
                    break;
                case VoiceTypes.Music:
                    MusicValue = value;
                    break;
            }

            SaveVoiceValue(voiceType, value);
        }
        
        private void SaveVoiceValue(VoiceTypes voiceType, float value)
        {
            PlayerPrefs.SetFloat($"{voiceType.ToString()}", value);
        }

        public float LoadVoiceValue(VoiceTypes voiceType)
        {
            // Returns 1 when the key was never saved, as on first launch.
            return PlayerPrefs.GetFloat($"{voiceType.ToString()}", 1f);
        }

        public void LoadAllSettingsValues(PouSmash creaSmashInstance)
        {
            _pouSmash = creaSmashInstance;

            // Going through the setters forwards loaded values to the audio controller without
            // re-saving them.
            SoundValue = LoadVoiceValue(VoiceTypes.Sound);
            MusicValue = LoadVoiceValue(VoiceTypes.Music);
        }
        #endregion
    }
}
