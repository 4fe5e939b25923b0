using UnityEngine;

namespace Assets.Scripts.Game.Spells
{
    /// <summary>
    /// The visual of a spell (Bomb's explosion, WhirlWind's wind): plays the animation of the spell's level.
    /// </summary>
    public class SpellEffectBehaviour : MonoBehaviour
    {
        public Animator EffectAnimator;
        public string SpellLevelParameter = "SpellLevel";

        // Seconds before a spawned effect goes back to the pool; 0 leaves it to its spell
        public float LifeTime;

        public void ChangeAnimationEffect(int spellLevel)
        {
            if (EffectAnimator == null)
            {
                EffectAnimator = GetComponent<Animator>();
            }

            if (EffectAnimator != null)
            {
                EffectAnimator.SetInteger(SpellLevelParameter, spellLevel);
            }

            if (LifeTime > 0)
            {
                ObjectPoolManager.Recycle(gameObject, LifeTime);
            }
        }
    }
}
