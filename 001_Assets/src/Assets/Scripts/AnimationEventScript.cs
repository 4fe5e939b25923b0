/*
 * Forwards an animation event to the assigned Sanshee boss behaviour by calling its AnimationEnded
 * method.
 */
using UnityEngine;
using Assets.Scripts.Game.CharacterBehaviours.Bosses;

namespace Assets.Scripts
{
    public class AnimationEventScript : MonoBehaviour
    {
        public SansheeBossBehaviour SansheeBossBehaviourReference;
        
        public void FireAnimationEndedEvent()
        {
            SansheeBossBehaviourReference.AnimationEnded();
        }
    }
}
