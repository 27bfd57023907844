/*
 * Keeps live particles grouped by particle type, updates them each frame, drops those marked for
 * removal, and draws each non-empty group as one batch of point sprites. A type must be added with
 * addParticleType before instances can join it; lookup by name scans the types in order. draw
 * copies a group's unmarked particles into a shared vertex array, sets blend and depth state from
 * the type, then turns off blending and point sprites, restores depth writes and records itself as
 * the last render state setter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    public class ParticleManager
    {
        /// <summary>
        /// Per-particle vertex matching the element table: position at offset 0 (12 bytes), size at
        /// 12, rotation at 16 sent as the second texture coordinate, colour at 20.
        /// </summary>
        private struct VertexParticle
        {
            public Vector3 position;
            public float size;
            public float rotation;
            public Color color;

            // For performance issues we are not using VertexPositionColor declaration
            public static readonly VertexElement[] VertexElements =
                new VertexElement[]
                {
                    new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                    new VertexElement(0, 12, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.PointSize, 0),
                    new VertexElement(0, 16, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
                    new VertexElement(0, 20, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
                };
            public static int SizeInBytes = 36;
        }

        private Dictionary<ParticleType, List<Particle>> particles = new Dictionary<ParticleType, List<Particle>>();
        /// <summary>
        /// Reused scratch list, so particles are not removed from a list while foreach is
        /// enumerating it.
        /// </summary>
        private List<Particle> removeList = new List<Particle>();
        private static Effect defaultEffect;
        private static VertexDeclaration vertexParticleDeclaration;

        /// <summary>
        /// Shared vertex array grown on demand in draw; it never shrinks.
        /// </summary>
        private VertexParticle[] vertices = new VertexParticle[1];

        public static void loadContent()
        {
            vertexParticleDeclaration = new VertexDeclaration(SnakesGame.Get.GraphicsDevice, VertexParticle.VertexElements);
            defaultEffect = SnakesGame.Get.Content.Load<Effect>("Effects/sample");
        }

        public void update(float time)
        {
            Profiler.start("ParticleManager.update");

            int validParticles = 0;

            foreach (List<Particle> particlesInstances in particles.Values)
            {
                removeList.Clear();

                foreach (Particle particleInstance in particlesInstances)
                {
                    validParticles++;
                    particleInstance.update(time);

                    if (particleInstance.MarkedForRemove)
                    {
                        removeList.Add(particleInstance);
                    }
                }

                // Removal runs after the loop because a List cannot change while foreach
                // enumerates it.
                foreach (Particle removeParticle in removeList)
                {
                    particlesInstances.Remove(removeParticle);
                }
            }

            Profiler.end();
        }

        public void addParticleType(ParticleType particleType)
        {
            // Dictionary.Add throws if the same type object is added twice.
            particles.Add(particleType, new List<Particle>());
        }

        public void addParticleInstance(ParticleType particleType, Particle particle)
        {
            // The dictionary indexer throws KeyNotFoundException when the type was never added.
            particles[particleType].Add(particle);
        }

        /// <summary>
        /// The first type with a matching name wins; an unknown name calls Trace.Fail and adds
        /// nothing.
        /// </summary>
        public void addParticleInstance(String particleTypeName, Particle particle)
        {
            foreach (ParticleType type in particles.Keys)
            {
                if (type.name.Equals(particleTypeName))
                {
                    addParticleInstance(type, particle);
                    return;
                }
            }

            System.Diagnostics.Trace.Fail("Particle type " + particleTypeName + " not found");
        }

        public void draw(DrawParameters drawParameters)
        {
            Profiler.start("ParticleManager.draw");

            foreach (ParticleType particleType in particles.Keys)
            {
                List<Particle> instances = particles[particleType];
                if (instances.Count == 0)
                {
                    continue;
                }

                Effect effect = particleType.effect;

                if (effect == null)
                {
                    // Types without their own effect fall back to the shared effect loaded in
                    // loadContent.
                    effect = defaultEffect;
                }

                effect.CurrentTechnique = effect.Techniques["PointSprites_2_0"];
                effect.Parameters["xWorld"].SetValue(Matrix.Identity);
                effect.Parameters["xView"].SetValue(drawParameters.viewMatrix);
                effect.Parameters["xProjection"].SetValue(drawParameters.projectionMatrix);
                effect.Parameters["xTexture"].SetValue(particleType.texture);

                // Resize the vertices array if needed
                if (vertices.Length < instances.Count)
                {
                    // Grows to twice the needed count so a slowly growing group does not
                    // reallocate every frame; e.g. 1 slot and 5 particles gives 10 slots.
                    vertices = new VertexParticle[instances.Count * 2];
                }

                int validParticles = 0;
                foreach (Particle particleInstance in instances)
                {
                    // Marked particles are still listed until the next update removes them, so
                    // they are skipped here and only copied ones are counted.
                    if (!particleInstance.MarkedForRemove)
                    {
                        vertices[validParticles].position = particleInstance.Position;
                        // Particle size is multiplied by 500 to get the sprite size; PointSizeMax
                        // below caps it.
                        vertices[validParticles].size = 500f * particleInstance.Size;
                        vertices[validParticles].color = particleInstance.ParticleColor;
                        vertices[validParticles].rotation = particleInstance.Rotation;
                        validParticles++;
                    }
                }

                int primitivesCount = validParticles;
                if (primitivesCount != 0)
                {
                    GraphicsDevice graphicsDevice = SnakesGame.Get.GraphicsDevice;
                    RenderState renderState = graphicsDevice.RenderState;
                    renderState.CullMode = drawParameters.cullMode;
                    renderState.AlphaBlendEnable = true;
                    renderState.AlphaBlendOperation = BlendFunction.Add;
                    renderState.SourceBlend = Blend.SourceAlpha;
                    // Blend types use standard alpha blending; any other mode, such as the
                    // additive flames, adds source times alpha onto the destination.
                    renderState.DestinationBlend = (particleType.blendMode == ParticleType.Mode.Blend) ? Blend.InverseSourceAlpha : Blend.One;
                    renderState.AlphaTestEnable = true;
                    renderState.AlphaFunction = CompareFunction.Greater;
                    // With reference 0 and Greater, fully transparent texels are discarded.
                    renderState.ReferenceAlpha = 0;
                    renderState.DepthBufferFunction = particleType.depthTestFunction;
                    renderState.DepthBufferEnable = true;
                    // Depth is tested but not written, so overlapping translucent sprites do not
                    // hide one another.
                    renderState.DepthBufferWriteEnable = false;
                    renderState.PointSizeMax = 4092f;

                    graphicsDevice.RenderState.PointSpriteEnable = true;

                    // Only the type named blood uses the rotation technique; every other type uses
                    // the plain point-sprite technique.
                    string technique = particleType.name.Equals("blood") ? "PointSpritesRot_2_0" : "PointSprites_2_0";

                    effect.CurrentTechnique = effect.Techniques[technique];
                    effect.Begin();
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        graphicsDevice.VertexDeclaration = vertexParticleDeclaration;
                        graphicsDevice.DrawUserPrimitives<VertexParticle>(
                            PrimitiveType.PointList, vertices, 0, primitivesCount);
                        pass.End();
                    }
                    effect.End();

                    graphicsDevice.RenderState.PointSpriteEnable = false;
                    renderState.DepthBufferEnable = true;
                    renderState.DepthBufferWriteEnable = true;
                    renderState.AlphaBlendEnable = false;
                    renderState.AlphaTestEnable = false;
                }
            }

            Profiler.end();

            // Tells RenderTools that render state was last changed here.
            RenderTools.lastRenderStateSetter = RenderTools.RenderStateSetter.ParticleManager;
        }

        /// <summary>
        /// Empties every type's instance list but keeps the types registered, then clears
        /// ParticleAction.
        /// </summary>
        public void clear()
        {
            foreach (List<Particle> particlesInstances in particles.Values)
            {
                particlesInstances.Clear();
            }

            ParticleAction.clear();
        }
    }
}
