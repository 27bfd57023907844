/*
 * A thrown weapon that fires one bouncing charge per shot and spends a full unit of ammo each
 * time. The charge takes no action on player contact. It spins while it moves and explodes once
 * after 0.45 seconds of life, calling explode with a 3.7 radius and playing the explosion sound.
 * The models and the sound are statics, so loadContent must run before a Dynamite or its bullet is
 * constructed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class Dynamite : ShootingWeapon
    {
        static SoundEffect explosionSound;
        static Model weaponModel;
        static Model bulletModel;

        public Dynamite()
            : base()
        {
            ammoPerShoot = 1.0f;
            cooldownTime = 0.2f;
            setModel(weaponModel);
            effectiveRange = 6;
            useThrowingSound();
            reloadTime = 2.2f;
            createExpectedBullets(1);
        }

        new public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Dynamite");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Dynamite");
            explosionSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Dynamite/dynamite_explode");
        }

        override public Bullet createBullet()
        {
            return new DynamiteBullet();
        }

        /// <summary>
        /// The weapon model is drawn only while ammoLeft is above zero.
        /// </summary>
        override public void draw(DrawParameters drawParameters)
        {
            if (ammoLeft > 0.0f)
            {
                base.draw(drawParameters);
            }
        }

        class DynamiteBullet : Bullet
        {
            const float range = 3.7f;

            public DynamiteBullet()
                : base()
            {
                speed = 10.0f;
                strikeForce = 20.0f;
                damage = 0.72f;
                // Because the charge is not removed on a hit, it stays alive until its timer ends.
                RemoveOnHit = false;
                setModel(bulletModel);
                actionOnLevelCollision = ActionOnLevelCollision.BOUNCE;
                IncludePlayerMovement = true;
                UseMovingPointCollision = false;
            }

            override public void update(float time)
            {
                base.update(time);

                // The removeInNextFrame check lets the explosion happen once. After it fires, the
                // charge is flagged for removal and marked as having hit, so later updates skip
                // this block.
                if (LifeTime > 0.45f && !removeInNextFrame)
                {
                    removeInNextFrame = true;
                    targetHit = true;
                    explode(range);
                    SoundManager.Get.playSingleSound(explosionSound, 1.0f);
                }
                // A zero movement vector has no heading to take an angle from, so the rotation is
                // left unchanged.
                if (MovementVector != Vector2.Zero)
                {
                    // The spin adds LifeTime × 10 radians to the heading. For example, at 0.3 s
                    // the model is turned 3 radians past its direction of travel.
                    Transform = Matrix.CreateRotationZ(CommonTools.angleFrom(MovementVector) + LifeTime * 10.0f);
                }
            }

            override public void onLevelCollision(List<Vector2> collisionResults)
            {
                base.onLevelCollision(collisionResults);
            }

            /// <summary>
            /// This empty override skips the base player-collision handling, so only the timed
            /// explosion affects players.
            /// </summary>
            override public void onPlayerCollision(Player player, List<Vector2> collisionResults)
            {
            }
        }
    }
}
