/*
 * Maps animation names to the clips and speed multipliers set on the component, and reports how
 * long a named animation takes to play at its multiplier.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyAnimations : MonoBehaviour
{
    public List<AnimationDataType> AnimationData;

    [System.Serializable]
    public class AnimationDataType
    {
        public AnimationClip AnimationClip;

        public string AnimationName;

        public float AnimationSpeedMultiplier;
    }

    public AnimationDataType GetAnimationData(string animationName)
    {
        // Returns the first entry with that name, or null when none matches.
        return AnimationData.Find(x => x.AnimationName == animationName);
    }

    public float GetActualAnimationWaitTime(string animationName)
    {
        // The wait time is the clip length divided by the multiplier; for example, a 2 s clip at
        // multiplier 0.5 takes 4 s. The name must exist, because the entry that is found is
        // dereferenced.
        return AnimationData.Find(x => x.AnimationName == animationName).AnimationClip.length / AnimationData.Find(x => x.AnimationName == animationName).AnimationSpeedMultiplier;
    }
}
