/*
 * Holds a list of audio sources and two smash clips assigned in the inspector, and exposes
 * PlaySmashAudio, whose body is empty.
 */
using System.Collections.Generic;
using Assets.Scripts;
using UnityEngine;

namespace Assets.Scripts.Game.Controllers
{
    public class CharacterAudioController : MonoBehaviour
    {
        public List<AudioSource> AudioSources;
        public AudioClip FirstSmashEffect;
        public AudioClip SecondSmashEffect;

        public void PlaySmashAudio()
        {
            
        }
    }
}
