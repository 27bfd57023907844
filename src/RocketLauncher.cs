/*
 * Rocket launcher weapon. Its rocket gains speed in flight, trails smoke, and explodes with a 2.7
 * radius on hitting the level or any player other than its owner. Each rocket owns a pool of smoke
 * particles, which it recycles once they are marked for removal. It also owns a looping
 * shoot-sound instance that keeps playing while the rocket is in flight.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class RocketLauncher : ShootingWeapon
    {
        private static SoundEffect explosionSound;

        private static SoundEffect thisShootSound;
        private static Model weaponModel;
        private static Model bulletModel;

        class RocketLauncherBullet : Bullet
        {
            const float range = 2.7f;

            private SoundEffectInstance shootSoundInstance;
            private List<SmokeParticle> smokeParticles = new List<SmokeParticle>();

            public RocketLauncherBullet()
            {
                speed = 25;
                strikeForce = 14;
                damage = 0.6f;
                RemoveOnHit = true;
                setModel(bulletModel);
                // One sound instance per rocket, played continuously while that rocket flies.
                shootSoundInstance = thisShootSound.CreateInstance();
            }

            public override void update(float time)
            {
                base.update(time);
                // targetHit stops the acceleration, smoke and sound once the rocket has exploded.
                if (!targetHit)
                {
                    Vector2 dir = MovementVector;
                    dir.Normalize();
                    // The velocity's length grows by 20 units per second of flight along the
                    // current heading; for example, after 0.5 s it has grown by 10.
                    MovementVector += 20 * time * dir;

                    int numParticles = 4;
                    for (int index = 0; index < numParticles; index++)
                    {
                        //get smoke particle
                        SmokeParticle smokeParticle = null;
                        // A particle marked for removal is reused before a new one is allocated,
                        // so the list only grows when every particle is still alive.
                        foreach (SmokeParticle s in smokeParticles)
                        {
                            if (s.MarkedForRemove)
                            {
                                smokeParticle = s;
                                smokeParticle.construct();
                                break;
                            }
                        }

                        if (smokeParticle == null)
                        {
                            smokeParticle = new SmokeParticle();
                            smokeParticles.Add(smokeParticle);
                            smokeParticle.construct();
                        }

                        //position smoke particle
                        Level.Get.ParticleManager.addParticleInstance("rocket_smoke", smokeParticle);
                        // Spreads the four puffs over the distance covered this update. Puff k
                        // sits k/4 of one update's travel behind Position, which fills the gap at
                        // any speed.
                        smokeParticle.Position = (Position - MovementVector * time * (float)index / (float)numParticles).toVector3();
                    }

                    SoundManager.Get.playContinuousSound(shootSoundInstance, 1);
                }              
            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                removeInNextFrame = true;
                targetHit = true;                
                SoundManager.Get.playSingleSound(explosionSound, 1);
                explode(range);
            }

            public override void onPlayerCollision(Player player, List<Vector2> collisionResults)
            {
                // The owner's own collider never triggers the rocket.
                if (player != Owner)
                {
                    // Clamps the rocket to the contact point before it explodes there.
                    stopOnCollision(player.Colliders, collisionResults);
                    removeInNextFrame = true;
                    targetHit = true;
                    explode(range);
                    SoundManager.Get.playSingleSound(explosionSound, 1);
                }
            }
        }

        public RocketLauncher()
        {
            ammoPerShoot = 1;
            cooldownTime = 0.2f;
            setModel(weaponModel);
            effectiveRange = 16;
            reloadTime = 2.7f;
            createExpectedBullets(1);
        }

        new public static void loadContent()
        { 
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Rocket_Launcher");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Rocket_Launcher_bullet");

            explosionSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/RocketLauncher/rocketlauncher_explosion");

            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/RocketLauncher/rocketlauncher_shoot");
        }

        public override Bullet createBullet()
        {
            return new RocketLauncherBullet();
        }
    }
}
