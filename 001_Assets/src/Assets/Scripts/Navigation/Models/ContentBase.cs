using System.Collections.Generic;
using PouSmashLibrary.Data.Helpers.Enums;
using UnityEngine;

namespace Assets.Scripts.Navigation.Models
{
    // A screen the content managers open and close (popup, panel or notice).
    // Open/Close show and hide it; OnOpened/OnClosed tell the manager once its animation has finished.
    public class ContentBase : MonoBehaviour
    {
        public ContentType ContentType;

        public AudioClip OpeningAudioClip;

        public System.Action<ContentType> Opening;

        public System.Action<ContentType> Closing;

        public event System.Action Opened;

        public event System.Action<bool> Closed;

        private readonly List<GameObject> _hiddenParticles = new List<GameObject>();

        protected virtual void Open(NavParams navParams)
        {
            gameObject.SetActive(true);
        }

        protected virtual void Close()
        {
            gameObject.SetActive(false);
        }

        protected virtual void OnOpened()
        {
            if (Opened != null)
                Opened();
        }

        protected virtual void OnClosed()
        {
            if (Closed != null)
                Closed(true);
        }

        // Particles would show through the screen opened over this one, so they are hidden meanwhile.
        public void EnableParticles(bool enable)
        {
            if (enable)
            {
                foreach (GameObject particleObject in _hiddenParticles)
                {
                    if (particleObject != null)
                        particleObject.SetActive(true);
                }
                _hiddenParticles.Clear();
                return;
            }

            foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
            {
                particle.gameObject.SetActive(false);
                _hiddenParticles.Add(particle.gameObject);
            }
        }
    }
}
