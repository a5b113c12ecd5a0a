// Stand-in for the Spine runtime (Spine, Spine.Unity): no skeleton is drawn; an animation set on a track completes on the next frame and stays current.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        internal string name;

        internal Animation(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class TrackEntry
    {
        internal Animation animation;
        internal int trackIndex;
        internal bool loop;
        internal int startFrame;
        internal bool completed;

        public Animation Animation
        {
            get { return animation; }
        }

        public int TrackIndex
        {
            get { return trackIndex; }
        }

        public bool Loop
        {
            get { return loop; }
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

        public event TrackEntryDelegate Complete;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            while (m_tracks.Count <= trackIndex)
            {
                m_tracks.Add(null);
            }
            // Any animation name is accepted here; the Spine runtime looks the name up in the
            // skeleton data and throws an ArgumentException when no animation has it.
            TrackEntry entry = new TrackEntry
            {
                animation = new Animation(animationName),
                trackIndex = trackIndex,
                loop = loop,
                startFrame = Time.frameCount
            };
            m_tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null;
        }

        public void ClearTracks()
        {
            m_tracks.Clear();
        }

        /// <summary>
        /// Raises Complete once for each entry set in an earlier frame.
        /// </summary>
        internal void Update()
        {
            foreach (TrackEntry entry in m_tracks.ToArray())
            {
                if (entry == null || entry.completed || entry.startFrame >= Time.frameCount || !m_tracks.Contains(entry))
                {
                    continue;
                }
                // An entry completes only once, looping or not; in Spine a looping entry raises
                // Complete again at the end of each loop.
                entry.completed = true;
                TrackEntryDelegate handler = Complete;
                if (handler != null)
                {
                    handler(entry);
                }
            }
        }
    }
}

namespace Spine.Unity
{
    public abstract class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = "";
        public string startsWith = "";
        public bool includeNone = true;
    }

    public class SkeletonGraphic : MonoBehaviour
    {
        private Spine.AnimationState m_state;

        public Spine.AnimationState AnimationState
        {
            get
            {
                if (m_state == null)
                {
                    m_state = new Spine.AnimationState();
                }
                return m_state;
            }
        }

        private void Update()
        {
            if (m_state != null)
            {
                m_state.Update();
            }
        }
    }
}
