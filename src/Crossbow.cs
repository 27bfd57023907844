/*
 * A crossbow that fires one bolt per shot, shows a loaded bolt on the weapon while one round is
 * left, and fires bolts that stop where they hit the level. The models and shoot sound are static
 * and set by loadContent, which must run before any Crossbow is built, since the constructor reads
 * them then.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace Snakes
{
    public class Crossbow : ShootingWeapon
    {
        static SoundEffect thisShootSound;
        DrawableObject bullet;
        static Model weaponModel;
        static Model bulletModel;
        public Crossbow() : base() { 
            ammoPerShoot = 1;
            cooldownTime = 0.2f;
            reloadTime = 0.8f;
            setModel(weaponModel);
            bullet = new DrawableObject(); bullet.setModel(bulletModel);
            effectiveRange = 8;
            shootSound = thisShootSound;
            createExpectedBullets(3);
        }
        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
            // The resting bolt is drawn only when exactly one round remains, at the weapon's
            // output point in weapon space.
            if (ammoLeft == 1)
            {
                bullet.Position = Owner.Position;
                bullet.Transform = Transform * Matrix.CreateTranslation(getOutPosition().toVector3());
                bullet.draw(drawParameters);
            }
        }
        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Crossbow");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Crossbow_bullet");
            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Crossbow/crossbow_shoot");
        }

        public override Bullet createBullet()
        {
            return new CrossbowBullet();
        }
        class CrossbowBullet : Bullet
        {
            /// <summary>
            /// Seconds the bolt has spent with a zero movement vector; more than 2 marks it for
            /// removal.
            /// </summary>
            float stoppedFor;
            Vector2 previousMovementVector;
            float updateTime;

            public CrossbowBullet() : base() {
                speed = 30; strikeForce = 5.5f; damage = 0.2f;
                RemoveOnHit = false;
                setModel(bulletModel); actionOnLevelCollision = ActionOnLevelCollision.STOP;
                UseMovingPointCollision = true;
            }
            public override void construct()
            {
                base.construct();
                stoppedFor = 0; previousMovementVector = Vector2.Zero; updateTime = 0;
                CollisionEnabled = true;
            }
            public override void update(float time)
            {
                // Saved before base.update so onLevelCollision can use the step that led into the
                // wall even after a stop zeroes MovementVector.
                previousMovementVector = MovementVector;
                updateTime = time;
                base.update(time);
                // Checked before this frame's time is added, so removal is requested on the update
                // after the total passes 2 seconds.
                if (stoppedFor > 2)
                {
                    removeInNextFrame = true;
                }
                if (MovementVector == Vector2.Zero)
                {
                    stoppedFor += time;
                }
                
            }
            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                // Pulls the bolt back by half of the last frame's step: a movement vector of
                // length 30 over a 0.02 s frame moves it back by 0.3.
                Position -= previousMovementVector * updateTime * 0.5f;
                base.onLevelCollision(collisionResults);
                // A stopped bolt neither collides nor damages; construct turns collision back on
                // for the next shot.
                CollisionEnabled = false;
                this.MotionSwingComponent.IsOwnerDamaging = false;
            }
            public override void  onPlayerCollision(Player player, List<Vector2> collisionResults)
            {                
 	             base.onPlayerCollision(player, collisionResults);
            }
            public override void draw(DrawParameters drawParameters)
            {
                base.draw(drawParameters);
            }
        }
    }
}
