/*
 * Simulates one drop of blood as a gravity-driven game object paired with a particle, and keeps
 * the marks drops leave on the level. Each update moves the drop and keeps its particle in step.
 * It then tests the path the drop moved along since the last frame against the level outline. On a
 * hit, onLevelCollision removes the drop and its particle and hands a position, angle and size to
 * the level's shared BloodMarks. BloodMarks fades and trims those marks over time and draws them
 * as one textured mesh, using the texture that loadContent loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    class Blood : GameObject 
    {
        private Particle bloodParticle;
        public Particle BloodParticle { get { return bloodParticle; } set { bloodParticle = value; } }

        private float size;
        public Blood()
        {
            bloodParticle = new Particle();
            // Scales 0.2 by a random factor: a random value of 0 gives 0.1 and a value of 1 gives
            // 0.2. construct repeats this, so each construction picks a new size.
            bloodParticle.Size = 0.2f * ((SnakesGame.Random.randomFloat() / 2f) + 0.5f);
        }

        private Vector2 movementVectorBeforeCollision;
        static SoundEffect bloodFall;

        public override void construct()
        {
            base.construct();
            movementVectorBeforeCollision = Vector2.Zero;
            size = 0;
            IsAffectedByGravity = true;
            // Level contact is found by update's own moving-point test against the outline, and
            // the built-in collision is switched off at the end of construct.
            actionOnLevelCollision = ActionOnLevelCollision.STOP;
            UseMovingPointCollision = true;
            bloodParticle.construct();
            // The particle is reset and placed at the drop, so it starts where the drop is.
            bloodParticle.Position = Position.toVector3();
            bloodParticle.Size = 0.2f * ((SnakesGame.Random.randomFloat() / 2f) + 0.5f);
            CollisionEnabled = false;
        }

        public override Vector2 Position
        {
            set
            {
                // Setting the drop's position also moves its particle, so the two stay together
                // even when the position is set from outside update.
                base.Position = value;
                bloodParticle.Position = value.toVector3();
            }
        }

        public float Size { get { return size; } set { size = value; } }

        public override void  update(float time)
        {
            // A drop that has lived more than five seconds is flagged for removal but still
            // updates this frame.
            if (LifeTime > 5f)
                MarkedForRemove = true;

 	        base.update(time);
            movementVectorBeforeCollision = MovementVector;
            bloodParticle.Position = Position.toVector3();

            bool collisionDetected = false;
            // Tests the segment from PreviousPosition to Position against the level outline, so a
            // fast drop cannot pass through a wall between two frames.
            Vector2 collisionPoint = Polygon.movingPointCollision(SnakesGame.Get.Level.Outline, PreviousPosition, Position, out collisionDetected);
            
            if (collisionDetected)
            {
                // Snaps the drop to the hit point before handing over to onLevelCollision, which
                // is passed null because it works out what it needs itself.
                Position = collisionPoint;
                onLevelCollision(null);
            }
        }

        public override void  draw(DrawParameters drawParameters)
        {
            // angleFrom needs a nonzero vector, so a drop that is not moving keeps its last
            // rotation.
            if (MovementVector != new Vector2(0))
                bloodParticle.Rotation = -CommonTools.angleFrom(MovementVector);
        }

        static Texture2D bloodMarkTexture;

        public static void loadContent(ContentManager contentManager)
        {
            // Registers the shared "blood" particle type with the current level's particle
            // manager, so a level must exist when this runs.
            ParticleType bloodType = new ParticleType();
            bloodType.texture = contentManager.Load<Texture2D>("Models\\blood_tx");
            bloodType.name = "blood";
            bloodType.depthTestFunction = CompareFunction.LessEqual;
            SnakesGame.Get.Level.ParticleManager.addParticleType(bloodType);
            bloodMarkTexture = contentManager.Load<Texture2D>("Models\\blood_mark");
            bloodFall = SnakesGame.Get.Content.Load<SoundEffect>("Player/blood_fall");
        }

        public override void onLevelCollision(List<Vector2> collisionResults)
        {
            // Both the drop and its particle are flagged, and the mark that replaces them goes to
            // the level's shared BloodMarks.
            bloodParticle.MarkedForRemove = true;
            MarkedForRemove = true;

            bool collisionDetected;
            Vector2 directionVector = Vector2.Zero; //out
            // Runs the outline test again with the overload that also returns a direction vector,
            // which is used below for the mark's angle and offset.
            Vector2 collisionPoint = Polygon.movingPointCollision(SnakesGame.Get.Level.Outline, PreviousPosition, Position, out collisionDetected, out directionVector);
        
            float rotation = CommonTools.angleFrom(directionVector);
            // Moves the mark along the direction by a hundredth of it and adds a random depth
            // offset scaled by 0.75.
            Vector3 colPos = collisionPoint.toVector3() + new Vector3(0f, 0f, SnakesGame.Random.randomHalfFloat() * 0.75f) + (directionVector * 0.01f).toVector3();
            // The mark size is 2.5 times Size, which construct resets to zero.
            SnakesGame.Get.Level.existingBloodMarks.addBloodMark(colPos, rotation, 2.5f * Size);
        }

        /// <summary>
        /// drawable object that takes care of blood marks left on terrain
        /// </summary>
        public class BloodMarks : DrawableObject
        {
            /// <summary>
            /// times when blood marks were made
            /// </summary>
            List<float> lifeTimes = new List<float>();

            const int initVerticesCapacity = 4000; //number of blood marks will never be that much

            /// <summary>
            /// vertices of blood marks
            /// </summary>
            List<VertexPositionColorTexture> vertices = new List<VertexPositionColorTexture>();

            /// <summary>
            /// NonGC optimisation
            /// </summary>
            VertexPositionColorTexture[] verticesArray = new VertexPositionColorTexture[initVerticesCapacity];

            /// <summary>
            /// Gives the list the same starting capacity as the spare array.
            /// </summary>
            public BloodMarks()
            {
                vertices.Capacity = initVerticesCapacity;
            }

            public void addBloodMark(Vector3 position, float rotation, float size)
            {
                lifeTimes.Add(0f);
                // Applies a fixed -90° turn about Y, then a random turn about X, then the
                // collision angle about Z, so each mark gets a random spin and follows the surface
                // direction.
                Matrix rotationMatrix = Matrix.CreateRotationY(-MathHelper.PiOver2) * Matrix.CreateRotationX(SnakesGame.Random.randomFloat() * 2 * MathHelper.Pi) * Matrix.CreateRotationZ(rotation);

                // Picks one quarter-sized cell of the texture: the X origin is 0, 0.25, 0.5 or
                // 0.75 and the Y origin is 0 or 0.25, which gives eight possible cells.
                Vector2 textureRectOrigin = new Vector2(SnakesGame.Random.Next(4) / 4.0f, SnakesGame.Random.Next(2) / 4.0f);
                Vector2 textureRectSize = new Vector2(1.0f / 4);
                Color color = Color.White;

                // Vertices are appended in the order marks are added, so they line up with
                // lifeTimes by index; update assumes six vertices per mark.
                List<VertexPositionColorTexture> newVertices = RenderTools.createQuad(position, size, rotationMatrix, textureRectOrigin, textureRectSize, color);

                foreach (VertexPositionColorTexture vertex in newVertices)
                    vertices.Add(vertex);
            }

            public override void update(float time)
            {
                Profiler.start("BloodMarks.update");
                // lifeTimes[i] owns vertices i*6 through i*6+5.
                for (int i = 0; i < lifeTimes.Count; i++)
                {
                    lifeTimes[i] += time;

                    if (lifeTimes[i] > 6f) //after six seconds, marks fade out and disappear completely three seconds later
                    {
                        // Alpha falls linearly from 255 at 6 s to 0 at 9 s. At 7.5 s it is 255*0.5
                        // = 127.5, which the cast truncates to 127, and Math.Max holds it at 0
                        // after 9 s.
                        byte alpha = (byte) (255 * Math.Max(0, 1f - (lifeTimes[i] - 6f) / 3f));

                        for (int j = 0; j < 6; j++) //6 vertices is one quad
                        {
                            VertexPositionColorTexture vertex = vertices[i*6 + j];
                            vertex.Color.A = alpha;
                            vertices[i*6 + j] = vertex;
                        }
                    }
                }

                // Marks are stored oldest first, so this loop finds the first mark younger than 9
                // s and removes every mark before it, along with their vertices. With [9.5, 9.1,
                // 4] it stops at i=2 and removes two marks and twelve vertices; stopping at i=0
                // removes nothing.
                for (int i = 0; i < lifeTimes.Count; i++)
                {
                    if (lifeTimes[i] < 9f)
                    {
                        lifeTimes.RemoveRange(0, i);
                        vertices.RemoveRange(0, i * 6);
                        break;
                    }

                    // Reaching the last mark without finding one under 9 s means every mark has
                    // fully faded, so both lists are emptied.
                    if (i == lifeTimes.Count - 1)
                    {
                        lifeTimes.Clear();
                        vertices.Clear();
                    }
                }
                Profiler.end();
            }

            public override void draw(DrawParameters drawParameters)
            {
                Profiler.start("BloodMarks.draw");

                // When the spare array is too small it grows to twice the vertex count, so it is
                // rarely reallocated; it is never shrunk.
                if (verticesArray.Length < vertices.Count)
                    verticesArray = new VertexPositionColorTexture[vertices.Count * 2];

                // Copies into the start of the array, and later slots may still hold old vertices,
                // so vertices.Count is passed to the draw call with it.
                vertices.CopyTo(verticesArray);

                drawParameters.cullMode = CullMode.CullClockwiseFace;
                drawParameters.depthTestFunction = CompareFunction.LessEqual;
                drawParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;

                RenderTools.drawTexturedMesh(drawParameters, verticesArray, vertices.Count, bloodMarkTexture);
 
                Profiler.end();
            }

            /// <summary>
            /// lifeTimes and vertices are cleared together so they stay aligned by index.
            /// </summary>
            public void clear()
            {
                vertices.Clear();
                lifeTimes.Clear();
            }
        }
    }
}
