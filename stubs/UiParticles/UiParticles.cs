// Stand-in for UiParticles (a renderer of a ParticleSystem in the UI): the component only marks the object.
using UnityEngine;

namespace UiParticles
{
    public class UiParticles : MonoBehaviour
    {
    }
}
