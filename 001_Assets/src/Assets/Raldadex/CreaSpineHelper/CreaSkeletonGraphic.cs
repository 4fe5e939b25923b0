/*
 * Wraps a SkeletonGraphic. Play activates its GameObject, replaces whatever runs on track 0 with
 * the named animation at the given speed, and can subscribe a callback to that track entry. Reset
 * clears every track.
 */
using System;
using Spine;
using Spine.Unity;

namespace Assets.Raldadex.CreaSpineHelper
{
    // Plays one Spine animation at a time on a SkeletonGraphic and reports its end.
    public class CreaSkeletonGraphic
    {
        private readonly SkeletonGraphic _skeletonGraphic;

        public CreaSkeletonGraphic(SkeletonGraphic skeletonGraphic)
        {
            _skeletonGraphic = skeletonGraphic;
        }

        public void Play(string animationName, float timeScale, bool loop, Action<TrackEntry> onComplete = null)
        {
            _skeletonGraphic.gameObject.SetActive(true);

            TrackEntry trackEntry = _skeletonGraphic.AnimationState.SetAnimation(0, animationName, loop);
            trackEntry.TimeScale = timeScale;

            // For a looping animation, Complete is raised at the end of each loop rather than
            // once.
            if (onComplete != null)
                trackEntry.Complete += onComplete;
        }

        public void Reset()
        {
            _skeletonGraphic.AnimationState.ClearTracks();
        }
    }
}
