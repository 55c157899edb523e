using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ContentLibrary.Model
{
    /// <summary>
    /// The skeleton and the animation clips of a skinned model, kept in the model's Tag.
    /// </summary>
    public class AnimationData
    {
        public Dictionary<string, AnimationClip> AnimationClips { get; set; }
        /// <summary>
        /// Each bone's transform relative to its parent when no clip moves it.
        /// </summary>
        public List<Matrix> BindPose { get; set; }
        /// <summary>
        /// Each bone's inverse bind pose, from model space into the bone's space.
        /// </summary>
        public List<Matrix> InverseBindPose { get; set; }
        /// <summary>
        /// Each bone's parent index, -1 for the root. Parents come before their children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; set; }
    }

    /// <summary>
    /// An animation: keyframes in time order, over Duration.
    /// </summary>
    public class AnimationClip
    {
        public TimeSpan Duration { get; set; }
        public List<Keyframe> Keyframes { get; set; }
    }

    /// <summary>
    /// From Time on, the bone's transform relative to its parent is Transform.
    /// </summary>
    public class Keyframe
    {
        public int Bone { get; set; }
        public TimeSpan Time { get; set; }
        public Matrix Transform { get; set; }
    }
}
