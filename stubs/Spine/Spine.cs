// Stand-in for the Spine runtime (Spine, Spine.Unity): a skeleton renderer that keeps its animation tracks and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class ExposedList<T> : List<T>
    {
    }

    public class Animation
    {
        public string Name { get; }
    }

    public class SkeletonData
    {
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
    }

    public class TrackEntry
    {
        public float MixDuration;
        internal readonly string animationName;
        internal readonly bool loop;
        internal readonly float delay;

        internal TrackEntry(string animationName, bool loop, float delay)
        {
            this.animationName = animationName;
            this.loop = loop;
            this.delay = delay;
        }
    }

    // Each track holds its current entry followed by the queued ones.
    public class AnimationState
    {
        private readonly Dictionary<int, List<TrackEntry>> tracks = new Dictionary<int, List<TrackEntry>>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry(animationName, loop, 0f);
            tracks[trackIndex] = new List<TrackEntry> { entry };
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = new TrackEntry(animationName, loop, delay);
            if (!tracks.TryGetValue(trackIndex, out List<TrackEntry> track))
            {
                tracks[trackIndex] = track = new List<TrackEntry>();
            }
            track.Add(entry);
            return entry;
        }
    }
}

namespace Spine.Unity
{
    // The skeleton file is the engine's asset and is not here, so the data lists no animations.
    public class SkeletonDataAsset : ScriptableObject
    {
        private SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            return skeletonData ?? (skeletonData = new SkeletonData());
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public bool loop;
        public float timeScale = 1f;
        private SkeletonDataAsset skeletonDataAsset;
        private string animationName;

        public Spine.AnimationState state { get; } = new Spine.AnimationState();

        public string AnimationName
        {
            get { return animationName; }
            set
            {
                animationName = value;
                state.SetAnimation(0, value, loop);
            }
        }

        // As the runtime does, the skeleton gets a mesh renderer beside it.
        public static SkeletonAnimation AddToGameObject(GameObject gameObject, SkeletonDataAsset skeletonDataAsset)
        {
            if (!gameObject.GetComponent<MeshRenderer>())
            {
                gameObject.AddComponent<MeshRenderer>();
            }
            SkeletonAnimation animation = gameObject.AddComponent<SkeletonAnimation>();
            animation.skeletonDataAsset = skeletonDataAsset;
            return animation;
        }

        /// <summary>
        /// Unlike the Spine runtime, where Update advances the animation state and poses the
        /// skeleton each frame, this stub's Update does nothing, so queued entries never play, mix
        /// or finish.
        /// </summary>
        public void Update()
        {
        }
    }
}
