/*
 * Plays an inspector-assigned clip for a throwable on an AudioSource supplied by the caller,
 * following the global effect setting and a default start delay.
 */
namespace Assets.Scripts.Game.ThrowableBehaviours
{
    using System;

    using UnityEngine;

    public class ThrowableAudio : MonoBehaviour
    {
        /// <summary>
        /// Default delay, used when PlayThrowableEffect receives zero; it goes to the ulong
        /// overload of AudioSource.Play, which counts the delay in samples.
        /// </summary>
        public ulong AudioDelay;

        [Serializable]
        public class ThrowableAudiosDefinitonDictionary : SerializableDictionary<ThrowableAudioTypes, AudioClip> { }

        [SerializeField]
        public ThrowableAudiosDefinitonDictionary ThrowableAudios = new ThrowableAudiosDefinitonDictionary();

        /// <summary>
        /// Does nothing when effects are off or the type has no clip; otherwise it sets that clip
        /// at full volume and plays it.
        /// </summary>
        public void PlayThrowableEffect(
            ThrowableAudioTypes throwableAudioType,
            AudioSource audioSource,
            ulong audioDelay = 0)
        {
            if (PouSmash.Instance.AudioController.GetEffectStatus() == Common.EffectStatus.Off)
            {
                return;
            }

            if (ThrowableAudios.ContainsKey(throwableAudioType))
            {
                audioSource.clip = ThrowableAudios[throwableAudioType];

                audioSource.volume = 1;

                var tempAudioDelay = audioDelay == 0 ? AudioDelay : audioDelay;

                audioSource.Play(tempAudioDelay);
            }
        }

        /// <summary>
        /// The type argument is ignored; the whole source is stopped.
        /// </summary>
        public void StopThrowableEffect(ThrowableAudioTypes throwableAudioType, AudioSource audioSource)
        {
            audioSource.Stop();
        }
    }
}
