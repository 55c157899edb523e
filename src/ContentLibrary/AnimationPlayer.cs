using System;
using Microsoft.Xna.Framework;
using ContentLibrary.Model;

namespace ContentLibrary
{
    /// <summary>
    /// Plays an AnimationClip on the skeleton of an AnimationData, and gives the skin transforms
    /// of the current pose.
    /// </summary>
    public class AnimationPlayer
    {
        private AnimationData data;
        private AnimationClip currentClip;
        private TimeSpan currentTime;
        private int currentKeyframe;

        private Matrix[] boneTransforms;
        private Matrix[] worldTransforms;
        private Matrix[] skinTransforms;

        public AnimationPlayer(AnimationData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            this.data = data;
            boneTransforms = new Matrix[data.BindPose.Count];
            worldTransforms = new Matrix[data.BindPose.Count];
            skinTransforms = new Matrix[data.BindPose.Count];
        }

        /// <summary>
        /// Makes the clip current at time zero, with the bones in the bind pose.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            currentClip = clip;
            currentTime = TimeSpan.Zero;
            currentKeyframe = 0;
            data.BindPose.CopyTo(boneTransforms, 0);
        }

        /// <summary>
        /// Moves the time (by time when relativeToCurrentTime, else to time), looping past the
        /// clip's Duration, and computes the pose at that time.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (relativeToCurrentTime)
                time += currentTime;
            if (currentClip.Duration > TimeSpan.Zero)
                time = TimeSpan.FromTicks(time.Ticks % currentClip.Duration.Ticks);

            // Keyframes are applied in order, so going back in time starts again from the first.
            if (time < currentTime)
            {
                currentKeyframe = 0;
                data.BindPose.CopyTo(boneTransforms, 0);
            }
            currentTime = time;

            while (currentKeyframe < currentClip.Keyframes.Count)
            {
                Keyframe keyframe = currentClip.Keyframes[currentKeyframe];
                if (keyframe.Time > currentTime)
                    break;
                boneTransforms[keyframe.Bone] = keyframe.Transform;
                currentKeyframe++;
            }

            for (int bone = 0; bone < worldTransforms.Length; bone++)
            {
                int parent = data.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * (parent < 0 ? rootTransform : worldTransforms[parent]);
                skinTransforms[bone] = data.InverseBindPose[bone] * worldTransforms[bone];
            }
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
