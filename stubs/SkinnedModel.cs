// Replacement of the skinned-model library the game uses (namespace SkinnedModel): skinning data
// carried in a model's Tag, animation clips of keyframes, and a player that poses the skeleton
// at a time inside a clip's range and computes the skin transforms.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>One bone's parent-relative transform from a moment of a clip on.</summary>
    public class Keyframe
    {
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }

    public class AnimationClip
    {
        /// <param name="keyframes">Sorted by time.</param>
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        public TimeSpan Duration { get; private set; }
        public List<Keyframe> Keyframes { get; private set; }
    }

    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            SkeletonHierarchy = skeletonHierarchy;
            InverseBindPose = new List<Matrix>();
            Matrix[] absolute = new Matrix[bindPose.Count];
            for (int bone = 0; bone < bindPose.Count; bone++)
            {
                int parent = skeletonHierarchy[bone];
                absolute[bone] = parent < 0 ? bindPose[bone] : bindPose[bone] * absolute[parent];
                InverseBindPose.Add(Matrix.Invert(absolute[bone]));
            }
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
        public List<Matrix> BindPose { get; private set; }
        public List<Matrix> InverseBindPose { get; private set; }
        public List<int> SkeletonHierarchy { get; private set; }
    }

    /// <summary>Plays the part of a clip between a begin and an end time, once or looped.</summary>
    public class AnimationPlayer
    {
        private readonly SkinningData skinningData;
        private readonly Matrix[] boneTransforms;
        private readonly Matrix[] worldTransforms;
        private readonly Matrix[] skinTransforms;
        private AnimationClip clip;
        private TimeSpan begin;
        private TimeSpan end;
        private bool looped;
        private TimeSpan time;

        public AnimationPlayer(SkinningData skinningData)
        {
            if (skinningData == null)
            {
                throw new ArgumentNullException("skinningData");
            }
            this.skinningData = skinningData;
            int bones = skinningData.BindPose.Count;
            boneTransforms = new Matrix[bones];
            worldTransforms = new Matrix[bones];
            skinTransforms = new Matrix[bones];
        }

        public void StartClip(AnimationClip clip, TimeSpan begin, TimeSpan end, bool looped)
        {
            if (clip == null)
            {
                throw new ArgumentNullException("clip");
            }
            this.clip = clip;
            this.begin = begin;
            this.end = end < begin ? begin : end;
            this.looped = looped;
            time = begin;
            pose();
        }

        public void Update(TimeSpan elapsed, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (clip == null)
            {
                throw new InvalidOperationException("StartClip must be called before Update.");
            }
            TimeSpan next = relativeToCurrentTime ? time + elapsed : begin + elapsed;
            if (next > end)
            {
                TimeSpan length = end - begin;
                // Past end, a looped clip wraps back into begin..end; for example, begin 1s, end
                // 3s and next 4.5s gives 1 + 3.5 % 2 = 2.5s. A clip that is not looped, or has no
                // length, holds at end.
                next = looped && length > TimeSpan.Zero ? begin + TimeSpan.FromTicks((next - begin).Ticks % length.Ticks) : end;
            }
            time = next;
            pose();

            for (int bone = 0; bone < boneTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = parent < 0 ? boneTransforms[bone] * rootTransform : boneTransforms[bone] * worldTransforms[parent];
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
            }
        }

        /// <summary>Each bone takes its latest keyframe at or before the current time, else its bind pose.</summary>
        private void pose()
        {
            skinningData.BindPose.CopyTo(boneTransforms, 0);
            foreach (Keyframe keyframe in clip.Keyframes)
            {
                if (keyframe.Time > time)
                {
                    break;
                }
                boneTransforms[keyframe.Bone] = keyframe.Transform;
            }
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
