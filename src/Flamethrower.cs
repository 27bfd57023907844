/*
 * Implements a flamethrower whose bullets are slowing, growing clusters of additive flame
 * particles; the weapon's update adds a temporary light at the flames' weighted centre.
 * loadContent must run before any Flamethrower is built, because the constructor uses its model
 * and the bullets register particles under the flame type it adds to the level's particle manager.
 * Each bullet holds three flame particles, moves and resizes them every update, marks itself for
 * removal after two seconds and hits other players only while their playerHit flag is clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Snakes
{
    public class Flamethrower : ShootingWeapon
    {
        private static SoundEffect thisShootSound;
        /// <summary>
        /// One sound instance shared by every flamethrower and bullet, so all young flames drive
        /// the same continuous sound.
        /// </summary>
        private static SoundEffectInstance thisShootSoundInstance;
        public class FlamethrowerBullet : Bullet
        {
            private const int numFlames = 3;
            /// <summary>
            /// flames, offsets and sizes are parallel arrays indexed by flame number.
            /// </summary>
            private Particle[] flames = new Particle[numFlames];
            private Vector2[] offsets = new Vector2[numFlames];
            private float[] sizes = new float[numFlames];
            private const float removeAfter = 2f;

            /// <summary>
            /// Uses the first flame's alpha (0–255) as this bullet's light weight; the weapon's
            /// update divides it by 255.
            /// </summary>
            public float getLight()
            {
                return flames[0].ParticleColor.A;
            }

            /// <summary>
            /// Particles are created once here and re-registered in construct, so the same particle
            /// objects serve each time construct runs.
            /// </summary>
            public FlamethrowerBullet(Player owner)
            {
                UpdateSteps = 1;
                Owner = owner;
                speed = 6;
                strikeForce = 0.03f;
                damage = 0.03f;
                // The bullet stays alive after touching a player, so one flame can hit several
                // players.
                RemoveOnHit = false;
                IsAffectedByGravity = false;

                for (int i = 0; i < numFlames; i++)
                {
                    flames[i] = new Particle();
                }
            }


            public override void construct()
            {
                base.construct();
                CollisionEnabled = true;
                for (int i = 0; i < numFlames; i++)
                {
                    Particle particle = flames[i];
                    particle.construct();
                    // Lookup by name needs the flame type added by loadContent; an unknown name
                    // makes the particle manager report a failure.
                    SnakesGame.Get.Level.ParticleManager.addParticleInstance("flame", particle);
                    flames[i] = particle;
                    // Reset so the particle manager keeps this particle after it is registered
                    // again.
                    particle.MarkedForRemove = false;
                    particle.BlendOneTime = 0;
                    particle.BlendZeroTime = 0.5f + SnakesGame.Random.randomFloat();

                    sizes[i] = SnakesGame.Random.randomFloat() + 1.5f;
                    // Each flame sits a random fraction of the shoot direction ahead, plus a small
                    // jitter from a random vector centred by subtracting 0.5 and scaled by 0.1.
                    offsets[i] = Owner.getShootDirection() * SnakesGame.Random.randomFloat() +
                        0.1f * (SnakesGame.Random.randomVector2() - new Vector2(0.5f));
                }
            }

            public override void update(float time)
            {
                base.update(time);

                if (MovementVector != Vector2.Zero)
                {
                    Vector2 dir = MovementVector;
                    dir.Normalize();
                    // Speed decays with age as 5/(LifeTime+0.5)^2: 20 at birth, 5 at 0.5 s, 0.8 at
                    // the 2 s removal. A zero vector is skipped since it has no direction to
                    // normalize.
                    MovementVector = dir * 5f / (float)Math.Pow(LifeTime + 0.5f, 2.0);
                }

                for (int i = 0; i < numFlames; i++)
                {
                    flames[i].Position = (Position + offsets[i]).toVector3();
                    // Flames grow linearly with age: 0.3×sizes[i] at birth, 3.0×sizes[i] at one
                    // second.
                    flames[i].Size = (LifeTime * 2.7f + 0.3f) * sizes[i];
                }

                if (LifeTime > removeAfter)
                {
                    MarkedForRemove = true;
                }

                // Only flames younger than one second feed the sound, with volume falling from 1
                // to 0 over that second.
                if (LifeTime < 1f)
                {
                    SoundManager.Get.playContinuousSound(thisShootSoundInstance, 1f - LifeTime);
                }
            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                base.onLevelCollision(collisionResults);
            }

            public override void onPlayerCollision(Player player, List<Vector2> collisionResults)
            {
                // Damage is scaled by the owner's amplification, and the push follows the current,
                // already slowed, movement vector.
                if (player != Owner && playerHit[player.Id] == false)
                {
                    playerHit[player.Id] = true;
                    player.getHit(Owner.DamageAmplification * damage, MovementVector * strikeForce, Position);
                }
            }

            /// <summary>
            /// Draws nothing itself; the visible flame is the particles rendered by the particle
            /// manager.
            /// </summary>
            public override void draw(DrawParameters drawParameters)
            {
            }
        }

        private static Model weaponModel;

        public Flamethrower()
        {
            ammoPerShoot = 0.03f;
            cooldownTime = 0.001f;
            setModel(weaponModel);
            effectiveRange = 4f;

            reloadTime = 3f;

            createExpectedBullets(60);
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Flamethrower");

            ParticleType flames = new ParticleType();
            flames.blendMode = ParticleType.Mode.Additive;
            flames.name = "flame";
            flames.texture = SnakesGame.Get.Content.Load<Texture2D>("Models/Particles/flame");
            SnakesGame.Get.Level.ParticleManager.addParticleType(flames);

            ParticleType smoke = new ParticleType();
            smoke.blendMode = ParticleType.Mode.Blend;
            smoke.name = "black_smoke";
            smoke.texture = SnakesGame.Get.Content.Load<Texture2D>("Models/Particles/smoke");
            SnakesGame.Get.Level.ParticleManager.addParticleType(smoke);

            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Flamethrower/flamethrower_shoot");
            thisShootSoundInstance = thisShootSound.CreateInstance();
        }

        public override void update(float time)
        {
            base.update(time);

            float totalLight = 0;
            Vector2 lightPosition = new Vector2(0, 0);

            // Alpha-weighted average of live bullet positions. Example: alpha 255 at (0,0) and
            // 127.5 at (3,0) give weights 1 and 0.5, centre (1,0) and totalLight 1.5.
            foreach (FlamethrowerBullet bullet in bulletsList)
            {
                if (!bullet.MarkedForRemove)
                {
                    lightPosition += bullet.Position * bullet.getLight() / 255f;
                    totalLight += bullet.getLight() / 255f;
                }
            }

            if (totalLight > 0)
            {
                PointLight light = new PointLight();
                light.position = (lightPosition / totalLight).toVector3();
                if (Level.Get.loadedLevel.Equals("icyland"))
                {
                    light.color = new Color(255, 128, 85).ToVector3();
                }
                else
                {
                    light.color = new Color(255, 94, 0).ToVector3();
                }
                
                // Brightness saturates once the weights sum to 3; the example above gives half the
                // base colour.
                light.color *= Math.Min(1f, totalLight / 3f);
                light.range = 8f;

                light.duration = 0.02f;
                // A one-frame light is removed after two updates at fixed power 0.45, so a new
                // light is added each frame while flames burn.
                light.isOneFrame = true;
                light.oneFrameValue = 0.45f;
                Level.Get.addLight(light);
            }
        }

        public override ShootingWeapon.Bullet createBullet()
        {
            return new FlamethrowerBullet(Owner);
        }
    }
}
