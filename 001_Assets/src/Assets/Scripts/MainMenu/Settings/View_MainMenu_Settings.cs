using Assets.Scripts.Common;
using UnityEngine;

namespace Assets.Scripts.MainMenu.Settings
{
    // The sound settings of the map screen (shown with the map's buttons): music and effects on or off.
    public class View_MainMenu_Settings : MonoBehaviour
    {
        public GameObject MusicOnIcon;

        public GameObject MusicOffIcon;

        public GameObject EffectsOnIcon;

        public GameObject EffectsOffIcon;

        private AudioController _audioController
        {
            get { return PouSmash.Instance.AudioController; }
        }

        private void OnEnable()
        {
            // The audio controller comes with the first asset bundle, after the scene is built.
            if (PouSmash.Instance != null && _audioController != null)
                ShowStatus();
        }

        // Turned on, a sound plays at full volume, as the pause popup's buttons set it (its sliders may have left it at 0).
        public void OnMusicButtonClick()
        {
            if (_audioController.MusicStatus == MusicStatus.Off)
                _audioController.SetMusicVolume(1);
            _audioController.MusicStatus = _audioController.MusicStatus == MusicStatus.On ? MusicStatus.Off : MusicStatus.On;
            ShowStatus();
        }

        public void OnEffectButtonClick()
        {
            if (_audioController.EffectsStatus == EffectStatus.Off)
                _audioController.SetEffectsVolume(1);
            _audioController.EffectsStatus = _audioController.EffectsStatus == EffectStatus.On ? EffectStatus.Off : EffectStatus.On;
            ShowStatus();
        }

        private void ShowStatus()
        {
            MusicOnIcon.SetActive(_audioController.MusicStatus == MusicStatus.On);
            MusicOffIcon.SetActive(_audioController.MusicStatus == MusicStatus.Off);
            EffectsOnIcon.SetActive(_audioController.EffectsStatus == EffectStatus.On);
            EffectsOffIcon.SetActive(_audioController.EffectsStatus == EffectStatus.Off);
        }
    }
}
