/*
 * Defines a thrown weapon whose projectiles bounce off level geometry, spin while flying, leave a
 * faint trail and come to rest on a later wall hit. loadContent must run before any Shuriken is
 * built, since the constructors read the static models and sound.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Snakes
{
    public class Shuriken : ShootingWeapon
    {
        static SoundEffect thisShootSound;

        static Model weaponModel;
        static Model bulletModel;

        public Shuriken()
        {
            ammoPerShoot = 1f;
            cooldownTime = 0.2f;

            setModel(weaponModel);

            // Range and speed are both written as a value divided by 25: 200/25 gives 8 here, and
            // the bullet's 500/25 gives 20.
            effectiveRange = 200f / 25f;
            shootSound = thisShootSound;

            createExpectedBullets(6);
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Shuriken");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Shuriken");
            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Shuriken/shuriken_shoot");
        }

        public override Bullet createBullet()
        {
            return new ShurikenBullet();
        }

        public override void draw(DrawParameters drawParameters)
        {
            // The weapon model is drawn only while ammo remains.
            if (ammoLeft > 0)
            {
                base.draw(drawParameters);
            }
        }

        /// <summary>
        /// Counts level collisions to decide between bouncing, stopping and removal.
        /// </summary>
        class ShurikenBullet : Bullet
        {
            const int maxReflections = 3;

            int numReflections = 0; // number of reflections.

            float stoppedFor = 0f;

            public ShurikenBullet()
            {
                speed = 500f / 25f;
                strikeForce = 2f;

                damage = 0.2f;

                // The shuriken keeps flying after hitting a player.
                RemoveOnHit = false;
                
                setModel(bulletModel);

                actionOnLevelCollision = ActionOnLevelCollision.BOUNCE;

                IncludePlayerMovement = true;
                UseMovingPointCollision = false;
                hasOwnBulletTransform = true;

                MotionSwingComponent.BaseAlpha = 100;
                // A dimmer, slower-fading trail: alpha 100 dropping by about 319 per second
                // (255/0.8) fades in roughly 0.31 s.
                MotionSwingComponent.SwingRemoveTime = 0.8f;
                IsAffectedByGravity = true;
            }

            /// <summary>
            /// Resets the flight state so a reused bullet starts again with no reflections, no
            /// stopped time and in bounce mode.
            /// </summary>
            public override void construct()
            {
                base.construct();

                IsAffectedByGravity = true;
                numReflections = 0;
                stoppedFor = 0f;
                actionOnLevelCollision = ActionOnLevelCollision.BOUNCE;
            }

            protected override void updateOwnTransform()
            {
                base.updateOwnTransform();

                if (MovementVector != Vector2.Zero)
                {
                    // The angle is the flight direction plus 30 radians per second of lifetime;
                    // with a zero movement vector the previous transform is kept.
                    Transform = Matrix.CreateRotationZ(CommonTools.angleFrom(MovementVector) + LifeTime * 30f);
                }
            }

            public override void update(float time)
            {
                // After the third level collision the base update is skipped, so the bullet no
                // longer moves and only its trail keeps fading.
                if (numReflections < maxReflections)
                    base.update(time);
                else
                    MotionSwingComponent.updateAlpha(time);


                // Once two reflections have happened the mode switches to STOP, so the third level
                // collision halts the bullet instead of bouncing it.
                if (numReflections == maxReflections - 1)
                {
                    actionOnLevelCollision = ActionOnLevelCollision.STOP;
                }

                if (numReflections >= maxReflections)
                    stoppedFor += time;

                // The resting shuriken is removed once more than two seconds of stopped time have
                // built up.
                if (stoppedFor > 2.0f)
                {
                    MarkedForRemove = true;
                }
            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                base.onLevelCollision(collisionResults);
                numReflections += 1;
            }

            public override void onPlayerCollision(Player player, List<Vector2> collisionResults)
            {
                base.onPlayerCollision(player, collisionResults);
            }
        }
    }
}
