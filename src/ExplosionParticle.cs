/*
 * Defines the explosion flash particle. loadContent registers its texture under "explosion" with
 * additive blending. Each update fades the alpha along a cubic curve and grows the sprite from
 * three to six times BaseSize over blendZeroTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    class ExplosionParticle : Particle
    {
        public static new void loadContent()
        {
            ParticleType particleType = new ParticleType();
            particleType.texture = SnakesGame.Get.Content.Load<Texture2D>("Models/Particles/Explosion");
            particleType.name = "explosion";
            particleType.blendMode = ParticleType.Mode.Additive;

            SnakesGame.Get.Level.ParticleManager.addParticleType(particleType);
        }

        public override void construct()
        {
            base.construct();

            BaseSize = 3f;
            BlendOneTime = 0.50f;
            BlendZeroTime = 2f;
        }

        public ExplosionParticle()
            : base()
        {
            BlendOneTime = 0.30f;
            BlendZeroTime = 1.5f;
        }

        public override void update(float time)
        {
            base.update(time);
            // Cubes the alpha taken as a fraction of 255, so it falls faster than the base fade;
            // alpha 128 gives 0.502 cubed times 255, about 32.
            particleColor.A = (byte)(255 * (ParticleColor.A / 255f * ParticleColor.A / 255f * ParticleColor.A / 255f));
            
            Size = (3 + lifeTime / blendZeroTime * 3) * BaseSize;
        }
    }
}
