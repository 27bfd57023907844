/*
 * Renders an XNA Model through one shared custom effect and can play skinned animation on it.
 * setModel swaps each part's BasicEffect for the effect loaded by the static loadContent, keeps
 * one texture per mesh and caches the effect's parameter handles; draw then sets device state and
 * fills those parameters mesh by mesh before drawing. The static point-light arrays are shared by
 * every instance and uploaded to the effect once per value of SnakesGame.FrameCounter. Animation
 * needs setModel, then IsAnimated, then addAnimation; blendToAnimation starts a cross-fade between
 * two animation players, which update advances and swaps when the fade ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;
using System.Diagnostics;

namespace Snakes
{
    public class DrawableObject
    {
        /// <summary>
        /// Length of the static point-light arrays; draw uploads them side by side, so they are
        /// kept at this same length.
        /// </summary>
        public const int MaxPointLights = 8;

        protected Vector2 position;
        /// <summary>
        /// Shared by every instance and copied to the effect only by the first object drawn while
        /// SnakesGame.FrameCounter holds a given value, so edits made after that show once the
        /// counter changes.
        /// </summary>
        public static Vector4[] PointLightsPositions = new Vector4[MaxPointLights];
        public static float[] PointLightsRanges = new float[MaxPointLights];
        public static Vector4[] PointLightsColors = new Vector4[MaxPointLights];
        public static bool[] PointLightsEnabled = new bool[MaxPointLights];
        /// <summary>
        /// Loaded by loadContent; setModel assigns this one instance to every BasicEffect part, so
        /// all models share it and the parameter values last written to it.
        /// </summary>
        private static Effect mainEffect;

        private Matrix transform = Matrix.Identity;
        /// <summary>
        /// Absolute bone transforms of the model's rest pose, captured once in setModel; draw reads
        /// them by the index of the parent of each mesh's bone.
        /// </summary>
        private Matrix[] absoluteBoneTransforms;

        protected Model model;
        /// <summary>
        /// Optional extra per-bone matrices, null until createAdditionalBonesTransforms; when
        /// present, draw multiplies in the entry for the parent of the mesh's bone first.
        /// </summary>
        protected Matrix[] bonesRotations;
        /// <summary>
        /// Skin palette sent to the Bones parameter; sized to the model's bone count and refilled
        /// in draw from the players' skin transforms.
        /// </summary>
        protected Matrix[] bonesAnimations;
        public bool flippedNormalX;
        private Texture[] textures;
        private bool doBlending = false;

        /// <summary>
        /// Handles taken in setModel from the last part visited; converted parts all hold
        /// mainEffect, so these address the shared effect and its values stay as the last object
        /// set them.
        /// </summary>
        EffectParameter pBones, pFlippedNormalX, pTexture, pDisableLightning, pFrameSet, pPointLightsPositions, pPointLightsColors, pPointLightsRanges,
            pLight0Direction, pLight0Color, pAmbientColor, pView, pProjection, pWorld;

        // animation
        private bool isAnimated;
        SkinningData skinningData;
        AnimationPlayer animationPlayer;
        /// <summary>
        /// Holds the animation being faded in; update swaps it with animationPlayer when the fade
        /// finishes.
        /// </summary>
        AnimationPlayer blendAnimationPlayer;
        /// <summary>
        /// blendTime is the fade length and blendDone the part already elapsed, both in the units
        /// of update's time argument; draw mixes poses by blendDone / blendTime.
        /// </summary>
        float blendTime;
        float blendDone;
        string currentAnimation;

        /// <summary>
        /// Forces the blended render path in draw even when the draw parameters ask for none.
        /// </summary>
        bool enableTransparency;

        public virtual Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Resets through the virtual Position property, so subclass overrides of it run too.
        /// </summary>
        public virtual void construct()
        {
            Position = Vector2.Zero;
            Transform = Matrix.Identity;
        }

        public Matrix[] AbsoluteBoneTransforms
        {
            get { return absoluteBoneTransforms; }
            set { absoluteBoneTransforms = value; }
        }

        public static void loadContent()
        {
            // Must run before setModel, which assigns this effect to the model's parts.
            mainEffect = SnakesGame.Get.Content.Load<Effect>("Effects/MainEffect");
        }

        struct Animation
        {
            public TimeSpan begin;
            public TimeSpan end;
        }

        /// <summary>
        /// Needs loadContent first. Each BasicEffect part gets mainEffect and keeps its texture in
        /// part.Tag; a Model already converted by an earlier call has no BasicEffect left, so the
        /// second loop recovers the textures from the tags. One texture is kept per mesh, the last
        /// one found winning.
        /// </summary>
        public virtual void setModel(Model model)
        {
            this.model = model;
            if (model == null)
            {
                // Trace.Fail only reports the problem. Execution continues and fails on the next
                // line's use of model.
                Trace.Fail("Model argument in setModel is null, probably loadContent() not called.");
            }

            // create textures from base effect of model meshes
            textures = new Texture[model.Meshes.Count];
            for (int m = 0; m < model.Meshes.Count; m++)
            {
                ModelMesh mesh = model.Meshes[m];
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (part.Effect is BasicEffect)
                    {
                        BasicEffect basicEffect = part.Effect as BasicEffect;
                        if (basicEffect.Texture != null)
                        {
                            textures[m] = basicEffect.Texture;
                        }
                        part.Effect = mainEffect;
                        // Keeping the texture on the Model's part lets a later setModel call with
                        // the same Model still find it after the BasicEffect is gone.
                        part.Tag = basicEffect.Texture;
                    }
                    // Reassigned for every part, so the handles that remain come from the last
                    // part of the last mesh.
                    pTexture = part.Effect.Parameters["Texture"];
                    pDisableLightning = part.Effect.Parameters["DisableLightning"];
                    pBones = part.Effect.Parameters["Bones"];
                    pFlippedNormalX = part.Effect.Parameters["FlippedNormalX"];
                    pFrameSet = part.Effect.Parameters["FrameSet"];
                    pPointLightsPositions = part.Effect.Parameters["PointLightsPositions"];
                    pPointLightsColors = part.Effect.Parameters["PointLightsColors"];
                    pPointLightsRanges = part.Effect.Parameters["PointLightsRanges"];
                    pLight0Direction = part.Effect.Parameters["Light0Direction"];
                    pLight0Color = part.Effect.Parameters["Light0Color"];
                    pAmbientColor = part.Effect.Parameters["AmbientColor"];
                    pView = part.Effect.Parameters["View"];
                    pProjection = part.Effect.Parameters["Projection"];
                    pWorld = part.Effect.Parameters["World"];
                }
            }

            // collect textures stored in mesh part tags
            for (int m = 0; m < model.Meshes.Count; m++)
            {
                ModelMesh mesh = model.Meshes[m];
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (part.Tag is Texture)
                    {
                        textures[m] = part.Tag as Texture;
                    }
                }
            }

            // create absolute bone transforms
            AbsoluteBoneTransforms = new Matrix[model.Bones.Count];
            // Rest-pose transforms read once here; later changes to the Model's bone transforms
            // are not picked up by draw.
            model.CopyAbsoluteBoneTransformsTo(AbsoluteBoneTransforms);

            // Filled in draw only when an animation player exists.
            bonesAnimations = new Matrix[model.Bones.Count];
        }

        /// <summary>
        /// Call after setModel; identity entries leave draw's world matrix unchanged until a caller
        /// edits bonesRotations.
        /// </summary>
        public void createAdditionalBonesTransforms()
        {
            // create transforms for additional bone data
            bonesRotations = new Matrix[model.Bones.Count];
            for (int j = 0; j < bonesRotations.Length; j++)
            {
                bonesRotations[j] = Matrix.Identity;
            }
        }

        public Matrix Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        /// <summary>
        /// The time argument only advances the fade; both players advance by SnakesGame's
        /// ElapsedGameTime whatever time is.
        /// </summary>
        public virtual void update(float time)
        {
            // Nothing advances unless IsAnimated is true.
            if (IsAnimated)
            {
                if (doBlending)
                {
                    blendDone += time;
                    // Once the fade passes its length the incoming player becomes the main one and
                    // the old main player waits as the next fade target; e.g. blendTime 0.5 with
                    // steps of 0.2 swaps on the third update, at 0.6.
                    if (blendDone > blendTime)
                    {
                        blendDone = blendTime;
                        AnimationPlayer swap = animationPlayer;
                        animationPlayer = blendAnimationPlayer;
                        blendAnimationPlayer = swap;
                        blendDone = 0;
                        doBlending = false;
                    }
                }
                animationPlayer.Update(SnakesGame.Get.GameTime.ElapsedGameTime, true, Matrix.Identity);
                blendAnimationPlayer.Update(SnakesGame.Get.GameTime.ElapsedGameTime, true, Matrix.Identity);
            }
            
        }

        /// <summary>
        /// Sets device state, then for each visible mesh fills the shared effect's parameters and
        /// draws it. World is extra rotation × rest-pose bone × Transform × translation to Position
        /// at z = 0; with XNA's row vectors the rotation applies first and the translation last.
        /// </summary>
        public virtual void draw(DrawParameters drawParameters)
        {
            RenderTools.lastRenderStateSetter = RenderTools.RenderStateSetter.DrawableObject;

            RenderState r = SnakesGame.Get.GraphicsDevice.RenderState;
            // if has to be transparent, enable transparency
            if (drawParameters.transparencyMode == DrawParameters.TransparencyMode.Blend || enableTransparency == true)
            {
                // The transparent path blends by source alpha, drops fully transparent pixels with
                // the alpha test, and tests depth without writing it, so objects drawn afterwards
                // behind this one are not hidden by it.
                r.AlphaBlendEnable = true;
                r.AlphaBlendOperation = BlendFunction.Add;
                r.SourceBlend = Blend.SourceAlpha;
                r.DestinationBlend = Blend.InverseSourceAlpha;
                r.AlphaTestEnable = true;
                r.AlphaFunction = CompareFunction.Greater;
                r.ReferenceAlpha = 0;

                r.DepthBufferEnable = true;
                r.DepthBufferWriteEnable = false;
            }
            else
            {
                // The opaque path writes depth so later geometry behind it is hidden.
                r.DepthBufferEnable = true;
                r.DepthBufferWriteEnable = true;
                r.AlphaBlendEnable = false;
                r.AlphaTestEnable = false;
            }
            // Depth function and culling come from the caller in both paths.
            r.DepthBufferFunction = drawParameters.depthTestFunction;
            r.CullMode = drawParameters.cullMode;

            // Wrap addressing repeats textures for coordinates outside 0 to 1.
            SnakesGame.Get.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            SnakesGame.Get.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            // draw all meshes
            for (int m = 0; m < model.Meshes.Count; m++)
            {
                ModelMesh mesh = model.Meshes[m];

                // skip collision topology
                if (mesh.ParentBone.Parent.Name.StartsWith("COL") || 
                    mesh.ParentBone.Parent.Name.StartsWith("OUT") ||
                    mesh.ParentBone.Parent.Name.StartsWith("NAV"))
                {
                    // Only the parent of the mesh's bone is tested for these prefixes.
                    continue;
                }

                bool disableLightning = !drawParameters.lightningEnabled;
                // NO_LIGHT anywhere in the mesh bone's name or its parent's turns lighting off for
                // this mesh even when the draw parameters enable it.
                if (mesh.ParentBone.Parent.Name.IndexOf("NO_LIGHT") != -1 || mesh.ParentBone.Name.IndexOf("NO_LIGHT") != -1)
                {
                    disableLightning = true;
                }

                Matrix translationMatrix = Matrix.CreateTranslation(new Vector3(position.X, position.Y, 0));

                foreach (Effect effect in mesh.Effects)
                {

                    // Keyed on the player existing, and the IsAnimated setter creates it for
                    // either value.
                    if (animationPlayer != null)
                    {
                        Matrix[] transforms = animationPlayer.GetSkinTransforms();
                        if (doBlending)
                        {
                            Matrix[] blendTransform = blendAnimationPlayer.GetSkinTransforms();
                            for (int k = 0; k < transforms.Length; k++)
                            {
                                // Entry-wise matrix mix; e.g. blendDone 0.25 with blendTime 0.5
                                // weights each pose by one half.
                                bonesAnimations[k] = Matrix.Lerp(transforms[k], blendTransform[k], blendDone / blendTime);
                            }
                        }
                        else
                        {
                            // Copies into the bone-count sized array, so the skin palette must be
                            // no longer than the model's bone count.
                            transforms.CopyTo(bonesAnimations, 0);
                        }

                        pBones.SetValue(bonesAnimations);
                        pFlippedNormalX.SetValue(flippedNormalX);
                    }

                    // The effect is shared, so every object sets its own texture and lighting flag.
                    pTexture.SetValue(textures[m]);
                    pDisableLightning.SetValue(disableLightning);

                    // point lights
                    if (pFrameSet.GetValueInt32() != SnakesGame.FrameCounter)
                    {
                        // set positions
                        pPointLightsPositions.SetValue(PointLightsPositions);
                        // FrameSet stores on the shared effect the frame it was last filled in, so
                        // only the first object drawn in a frame uploads the light arrays and
                        // direction, and later objects keep that first object's lightDirection.
                        pPointLightsColors.SetValue(PointLightsColors);
                        pPointLightsRanges.SetValue(PointLightsRanges);
                        pFrameSet.SetValue(SnakesGame.FrameCounter);

                        // global light
                        Vector3 light0Direction = drawParameters.lightDirection * new Vector3(1, -1, -1);
                        // Y and Z are negated: a lightDirection of (1, 2, 3) is sent as (1, -2,
                        // -3).
                        pLight0Direction.SetValue(light0Direction);
                    }
                    // Colors and matrices are set on every draw, unlike the point lights.
                    pLight0Color.SetValue(drawParameters.diffuseColor);
                    pAmbientColor.SetValue(drawParameters.ambientColor);

                    pView.SetValue(drawParameters.viewMatrix);
                    pProjection.SetValue(drawParameters.projectionMatrix);

                    Matrix rotationMatrix = Matrix.Identity;
                    if (bonesRotations != null)
                    {
                        // Indexed by the parent of the mesh's bone, the same index used for the
                        // rest-pose transform.
                        rotationMatrix = bonesRotations[mesh.ParentBone.Parent.Index];
                    }
                    pWorld.SetValue(
                        rotationMatrix * AbsoluteBoneTransforms[mesh.ParentBone.Parent.Index] * transform * translationMatrix);
                }
                
                // Draws with whatever the shared effect holds now, so each parameter above must be
                // set before this call.
                mesh.Draw();
            }
        }

        public bool IsAnimated
        {
            get { return isAnimated; }
            // Setting either value rebuilds the animation table, dropping earlier addAnimation
            // entries. Needs setModel with a model tagged with SkinningData, else throws
            // InvalidOperationException; both players start on AnimationSet0 over 0 to 40 ms,
            // unlooped.
            set { 
                isAnimated = value;
                animations = new Dictionary<string,Animation>();
                skinningData = model.Tag as SkinningData;
                if (skinningData == null)
                    throw new InvalidOperationException("This model does not contain a SkinningData tag.");
                animationPlayer = new AnimationPlayer(skinningData);
                blendAnimationPlayer = new AnimationPlayer(skinningData);
                AnimationClip clip = skinningData.AnimationClips["AnimationSet0"];
                animationPlayer.StartClip(clip, new TimeSpan(0), new TimeSpan(0, 0, 0, 0, 40), false);
                blendAnimationPlayer.StartClip(clip, new TimeSpan(0), new TimeSpan(0, 0, 0, 0, 40), false);
            }
        }

        Dictionary<string, Animation> animations;

        /// <summary>
        /// Dictionary.Add throws on a repeated name, and the table is null until IsAnimated has
        /// been set.
        /// </summary>
        public void addAnimation(string name, TimeSpan begin, TimeSpan end)
        {
            Animation a = new Animation();
            a.begin = begin;
            a.end = end;
            animations.Add(name,a);
        }

        /// <summary>
        /// The setter changes only the name blendToAnimation compares against; no clip is started.
        /// </summary>
        public string CurrentAnimation
        {
            get { return currentAnimation; }
            set { currentAnimation = value; }
        }

        public void blendToAnimation(string name, float time, bool looped)
        {
            // Every animation is a time range inside the single clip "AnimationSet0". Requesting
            // the current name again does nothing. A non-null name starts on the blend player and
            // fades in over time; a null name stops at once on the clip's first 40 ms, as
            // IsAnimated starts.
            Trace.Assert(IsAnimated);
            // zero changes
            if (currentAnimation != null && name != null && 
                currentAnimation.Equals(name))
                return; // nothing is being done
            if (currentAnimation == null && name == null)
                return;

            AnimationClip clip = skinningData.AnimationClips["AnimationSet0"];

            currentAnimation = name;

            if (currentAnimation == null)
            {
                animationPlayer.StartClip(clip, new TimeSpan(0), new TimeSpan(0, 0, 0, 0, 40), false);
                doBlending = false;
            }
            else
            {
                // An unknown name throws KeyNotFoundException from the table lookup.
                blendAnimationPlayer.StartClip(clip, animations[name].begin, animations[name].end, looped);
                doBlending = true;
            }

            // A new request during a fade restarts the blend player and resets progress while the
            // main player keeps running.
            blendDone = 0f;
            blendTime = time;
        }

        public bool EnableTransparency {
            get { return enableTransparency; }
            set { enableTransparency = value; }
        }
    }
}
