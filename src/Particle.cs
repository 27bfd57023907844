/*
 * Simulates one particle that drifts by its movement vector each update, fades its colour's alpha
 * between two lifetime marks, and raises MarkedForRemove once a time limit or the fade end passes,
 * so whoever holds it can drop it. The texture and vertex declaration are static and shared by
 * every particle. loadContent must run after the SnakesGame instance exists, because it reads that
 * instance's device and content manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class Particle
    {
        private float removeAfterTime = 0;

        protected float lifeTime;
        protected float blendOneTime;
        protected float blendZeroTime;
        private bool markedForRemove;

        public float RemoveAfterTime
        {
            get { return removeAfterTime; }
            set { removeAfterTime = value; }
        }

        /// <summary>
        /// Returns every per-particle field to a start state so an instance can be set up again
        /// through the virtual hook. Size ends at 0 and BaseSize at 1, because the later size field
        /// write replaces the value set through Size.
        /// </summary>
        public virtual void construct()
        {
            lifeTime = 0;
            particleColor = Color.White;
            Size = 1.0f;
            BaseSize = 1.0f;
            removeAfterTime = 0;
            blendOneTime = 0;
            blendZeroTime = 0;
            markedForRemove = false;
            position = Vector3.Zero;
            particleColor = Color.White;
            this.MovementVector = Vector3.Zero;
            size = 0.0f;
            rotation = 0;
        }

        public Particle()
        {
            lifeTime = 0;
            particleColor = Color.White;
            Size = 1.0f;
            BaseSize = 1.0f;
        }

        public Particle(String type)
            : this()
        {

        }



        private Vector3 position;

        protected Color particleColor;
        private float baseSize;
        private Vector3 movementVector;
        private static VertexDeclaration vertexPositionColorDeclaration;

        public float BlendZeroTime
        {
            get { return blendZeroTime; }
            set { blendZeroTime = value; }
        }

        public float BlendOneTime
        {
            get { return blendOneTime; }
            set { blendOneTime = value; }
        }

        public bool MarkedForRemove
        {
            get { return markedForRemove; }
            set { markedForRemove = value; }
        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }


        public float BaseSize
        {
            get { return baseSize; }
            set { baseSize = value; }
        }

        public Color ParticleColor
        {
            get { return particleColor; }
            set { particleColor = value; }
        }

        public Vector3 MovementVector
        {
            get { return movementVector; }
            set { movementVector = value; }
        }

        /// <summary>
        /// lifeTime accumulates unscaled, so the removal and blend thresholds are measured in the
        /// same seconds the caller passes.
        /// </summary>
        public virtual void update(float time)
        {
            lifeTime += time;
            Position += MovementVector * time;

            // A removeAfterTime of 0 means no time limit; otherwise the particle is flagged on the
            // first update after lifeTime passes it.
            if (removeAfterTime != 0 && lifeTime > removeAfterTime)
            {
                MarkedForRemove = true;
            }

            // Alpha stays 1 until blendOneTime and then falls linearly to 0 at blendZeroTime.
            // Example: blendOneTime 1, blendZeroTime 3, lifeTime 2 gives 1 - 1/2 = 0.5, so A
            // becomes 127.
            if (blendZeroTime != 0)
            {
                System.Diagnostics.Trace.Assert(blendZeroTime > blendOneTime);
                float alpha = MathHelper.Clamp(1.0f - (lifeTime - blendOneTime) / (blendZeroTime - blendOneTime), 0.0f, 1.0f);
                if (lifeTime > blendZeroTime)
                {
                    MarkedForRemove = true;
                }

                particleColor.A = (byte)(alpha * 255f);
            }
        }

        /// <summary>
        /// Must run once before any particle is drawn, because the texture and vertex declaration
        /// are static and shared by every instance.
        /// </summary>
        public static void loadContent()
        {
            vertexPositionColorDeclaration = new VertexDeclaration(SnakesGame.Get.GraphicsDevice, VertexPositionColor.VertexElements);

            particleTexture = SnakesGame.Get.Content.Load<Texture2D>(@"Models/blood_tx");
        }

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        float size;
        float rotation;

        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        static Texture2D particleTexture;
    }
}
