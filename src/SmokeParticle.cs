/*
 * Defines the smoke puff particle, registered under "rocket_smoke". Each update cubes the faded
 * alpha, grows the size with lifetime and slows the sideways drift.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class SmokeParticle : Particle
    {
        public static new void loadContent()
        {
            ParticleType particleType = new ParticleType();
            particleType.texture = SnakesGame.Get.Content.Load<Texture2D>("Models/Particles/smoke");
            particleType.name = "rocket_smoke";

            SnakesGame.Get.Level.ParticleManager.addParticleType(particleType);
        }

        public override void construct()
        {
            base.construct();

            BaseSize = 3f;
            BlendOneTime = 0.50f;
            BlendZeroTime = 2f;
        }

        public SmokeParticle()
            : base()
        {
            BaseSize = 3f;
            BlendOneTime = 0.50f;
            BlendZeroTime = 2f;
        }

        public override void update(float time)
        {
            base.update(time);
            particleColor.A = (byte)(255 * (ParticleColor.A / 255f * ParticleColor.A / 255f * ParticleColor.A / 255f));
            // BaseSize scales only the growth term: with BaseSize 3, the size goes from 0.6 at
            // lifeTime 0 to 0.6 + 1.8 = 2.4 when lifeTime reaches blendZeroTime.
            Size = 0.6f + lifeTime / blendZeroTime * 0.6f * BaseSize;

            // sideways drift of the smoke gradually slows down
            MovementVector -= new Vector3(0.65f * time * Math.Sign(MovementVector.X), 0f, 0f);
        }
    }
}
