// Stand-in for Spine's UI renderer (Spine.Unity.SkeletonGraphic) and its AnimationState: tracks are stored and their
// time advanced each frame; with no skeleton data here every animation lasts one second, then Complete is raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public string AnimationName { get; internal set; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float TrackTime { get; set; }
        public float AnimationEnd { get; set; } = 1f;

        public event Action<TrackEntry> Complete;

        internal void Advance(float delta)
        {
            float before = TrackTime;
            TrackTime += delta * TimeScale;
            if (AnimationEnd <= 0f)
                return;
            int loopsBefore = (int)(before / AnimationEnd), loopsAfter = (int)(TrackTime / AnimationEnd);
            if (loopsAfter > loopsBefore && (Loop || loopsBefore == 0))
                Complete?.Invoke(this);
        }
    }

    public class AnimationState
    {
        private readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        /// <summary>
        /// Any name is accepted here, whereas Spine throws when the skeleton data has no animation
        /// of that name.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { TrackIndex = trackIndex, AnimationName = animationName, Loop = loop };
            _tracks[trackIndex] = entry;
            return entry;
        }

        public void ClearTracks() => _tracks.Clear();

        public void Update(float delta)
        {
            foreach (TrackEntry entry in new List<TrackEntry>(_tracks.Values))
                entry.Advance(delta);
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonGraphic : MonoBehaviour
    {
        public float timeScale = 1f;

        public AnimationState AnimationState { get; } = new AnimationState();

        private void Update() => AnimationState.Update(Time.deltaTime * timeScale);
    }
}
