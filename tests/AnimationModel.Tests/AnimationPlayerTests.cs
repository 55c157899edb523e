/*
 * Checks an AnimationPlayer built over a two-bone skeleton whose clip keys only the child bone.
 * Play builds the clip and starts it, and each test moves it with Update, either relative or
 * absolute. ChildX then reads the child's skin translation along x. With bind poses 1 and 1 and
 * inverse bind poses -1 and -2, the child's skin x is its world x minus 2. So it reads 0 at the
 * bind pose, 1 after the 0.5 s keyframe and 2 after the 0.8 s one.
 */
using System;
using System.Collections.Generic;
using ContentLibrary;
using ContentLibrary.Model;
using Microsoft.Xna.Framework;
using Xunit;

namespace AnimationModel.Tests
{
    public class AnimationPlayerTests
    {
        private static Matrix Move(float x)
        {
            return Matrix.CreateTranslation(new Vector3(x, 0, 0));
        }

        /// <summary>
        /// Two bones, each 1 along x from its parent; the clip moves the child to 2 at 0.5 s
        /// and to 3 at 0.8 s.
        /// </summary>
        private static AnimationPlayer Play(out AnimationClip clip)
        {
            clip = new AnimationClip
            {
                Duration = TimeSpan.FromSeconds(1),
                Keyframes = new List<Keyframe>
                {
                    new Keyframe { Bone = 1, Time = TimeSpan.FromSeconds(0.5), Transform = Move(2) },
                    new Keyframe { Bone = 1, Time = TimeSpan.FromSeconds(0.8), Transform = Move(3) }
                }
            };
            AnimationData data = new AnimationData
            {
                AnimationClips = new Dictionary<string, AnimationClip> { { "WALK", clip } },
                BindPose = new List<Matrix> { Move(1), Move(1) },
                InverseBindPose = new List<Matrix> { Move(-1), Move(-2) },
                SkeletonHierarchy = new List<int> { -1, 0 }
            };
            AnimationPlayer player = new AnimationPlayer(data);
            player.StartClip(clip);
            return player;
        }

        private static float ChildX(AnimationPlayer player)
        {
            // M41 is the x of the translation row in XNA's row-vector matrices.
            return player.GetSkinTransforms()[1].M41;
        }

        [Fact]
        public void KeyframesApplyUpToTheCurrentTimeAndLoopPastTheDuration()
        {
            AnimationClip clip;
            AnimationPlayer player = Play(out clip);

            // true makes the time relative. 0.4 s is before the first keyframe, so the child keeps
            // its bind pose: world 1 + 1 is 2, and skin 2 - 2 is 0.
            player.Update(TimeSpan.FromSeconds(0.4), true, Matrix.Identity);
            Assert.Equal(0, ChildX(player), 5);
            player.Update(TimeSpan.FromSeconds(0.1), true, Matrix.Identity);
            Assert.Equal(1, ChildX(player), 5);
            player.Update(TimeSpan.FromSeconds(0.4), true, Matrix.Identity);
            // 0.4 + 0.1 + 0.4 is 0.9 s, past the 0.8 s keyframe: world 1 + 3 is 4, and skin 4 - 2
            // is 2.
            Assert.Equal(2, ChildX(player), 5);

            // 0.9 + 0.3 is 0.2 into the next loop: back to the bind pose.
            player.Update(TimeSpan.FromSeconds(0.3), true, Matrix.Identity);
            Assert.Equal(0, ChildX(player), 5);
            Assert.Equal(TimeSpan.FromSeconds(0.2), Harness.Get(player, "currentTime"));
        }

        [Fact]
        public void AbsoluteTimeSetsTheTimeAndGoingBackStartsFromTheFirstKeyframe()
        {
            AnimationClip clip;
            AnimationPlayer player = Play(out clip);

            player.Update(TimeSpan.FromSeconds(0.9), false, Matrix.Identity);
            Assert.Equal(2, ChildX(player), 5);
            // false sets the time to 0.6 s, earlier than 0.9 s, so the keyframes are replayed from
            // the start and only the 0.5 s one applies.
            player.Update(TimeSpan.FromSeconds(0.6), false, Matrix.Identity);
            Assert.Equal(1, ChildX(player), 5);
            // A relative 0.1 s reaches 0.7 s, still before the 0.8 s keyframe, so the skin stays
            // at 1.
            player.Update(TimeSpan.FromSeconds(0.1), true, Matrix.Identity);
            Assert.Equal(1, ChildX(player), 5);
        }

        [Fact]
        public void SkinIsInverseBindPoseTimesTheWorldThroughTheHierarchy()
        {
            AnimationClip clip;
            AnimationPlayer player = Play(out clip);
            Matrix root = Matrix.CreateRotationY(MathHelper.ToRadians(90));

            player.Update(TimeSpan.FromSeconds(0.5), false, root);

            // Child world: 2 (its keyframe) + 1 (the root bone) along x, turned onto -z; the
            // inverse bind pose takes 2 back before the turn.
            Vector3 child = player.GetSkinTransforms()[1].Translation;
            Assert.Equal(0, child.X, 5);
            Assert.Equal(-1, child.Z, 5);
            // The parent's world is 1 along x turned onto -1 on z, and its inverse bind pose -1
            // turns to +1 on z, so the two cancel.
            Vector3 parent = player.GetSkinTransforms()[0].Translation;
            Assert.Equal(0, parent.Z, 5);
        }
    }
}
