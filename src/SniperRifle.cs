/*
 * Defines a single-round rifle that draws a laser sight from the muzzle to the first level
 * obstacle along the aim. loadContent must run before construction, because the rifle and bullet
 * constructors read the static models and sound it loads. Each draw stretches the sight model
 * along X to the hit distance and rotates it to the shoot direction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Snakes
{
    public class SniperRifle : ShootingWeapon
    {
        private DrawableObject laserSight;
        private static SoundEffect thisShootSound;
        private static Model sightModel;

        private static Model weaponModel;
        private static Model bulletModel;

        public SniperRifle()
        {
            ammoPerShoot = 1f;
            cooldownTime = 0.2f;

            setModel(weaponModel);
            
            reloadTime = 2.35f;
            Accuracy = 0f;

            laserSight = new DrawableObject();
            laserSight.setModel(sightModel);

            doCreateSmokeOnShoot = true;
            effectiveRange = 40;
            shootSound = thisShootSound;
            createExpectedBullets(1);
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/sniper_rifle");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/pistol_bullet");
            sightModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/laser_sight");
            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/SniperRifle/sniperrifle_shoot");
        }

        public override ShootingWeapon.Bullet createBullet()
        {
            return new SniperRifleBullet();
        }


        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
            bool collides;
            // The muzzle position is the weapon's out position offset by the owner's position.
            Vector2 collisionPoint, gunEndPosition = getOutPosition() + Owner.Position;
            laserSight.Position = gunEndPosition;
            collisionPoint = Polygon.movingPointCollision(SnakesGame.Get.Level.Colliders, gunEndPosition,
                gunEndPosition + Owner.getShootDirection() * 100f, out collides);
            // Scales the beam to the muzzle-to-hit length at 0.04 thickness, then rotates it to
            // the aim angle; a wall 12 units away gives X scale 12.
            laserSight.Transform = Matrix.CreateScale(new Vector3((gunEndPosition - collisionPoint).Length(), 0.04f, 1f))
                * Matrix.CreateRotationZ(CommonTools.angleFrom(Owner.getShootDirection()));
            DrawParameters parameters = drawParameters;
            parameters.transparencyMode = DrawParameters.TransparencyMode.Blend;

            // The sight is not drawn while the muzzle position is blocked.
            if (!isOutPositionBlocked())
            {
                laserSight.draw(parameters);
            }
        }

        class SniperRifleBullet : Bullet
        {
            public SniperRifleBullet()
            {
                speed = 150;
                strikeForce = 1f;
                damage = 0.49f;
                RemoveOnHit = true;
                setModel(bulletModel);
                MotionSwingComponent.BaseAlpha = 120;
                MotionSwingComponent.SwingRemoveTime = 0.8f;
            }
        }
    }
}
