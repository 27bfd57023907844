/*
 * A beam weapon that hits instantly instead of spawning bullets. Each successful shoot traces a
 * ray up to 100 units to the level geometry, then tests every living opponent along that shortened
 * segment and damages each one crossed. enabled is cleared in update and set in shoot, so the beam
 * is drawn only if shoot fired since the last update. Static assets come from loadContent, which
 * must run first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Snakes
{
    public class Laser : ShootingWeapon
    {
        private DrawableObject laserBeam;
        #region Static stuff

        private static Model weaponModel;
        private static Model bulletModel;
        private static SoundEffect thisShootSound;

        #endregion

        Vector2 target;
        bool enabled;

        public Laser()
        {
            // The tiny ammo cost and 1 ms cooldown let it fire about once per frame; at that rate,
            // 50 shots use 1.0 of ammo.
            ammoPerShoot = 0.02f;
            cooldownTime = 0.001f;
            setModel(weaponModel);
            reloadTime = 3.0f;
            Accuracy = 0f;
            laserBeam = new DrawableObject();
            laserBeam.setModel(bulletModel);
            effectiveRange = 40.0f;
            shootSound = thisShootSound;
            IsShootSoundContinuous = true;
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/laser");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/laser_beam");
            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Laser/laser_shoot");
        }

        /// <summary>
        /// Returns null because damage comes from the ray tests in shoot.
        /// </summary>
        public override Bullet createBullet()
        {
            return null;
        }

        public override void update(float time)
        {
            base.update(time);
            enabled = false;
        }

        float shootTime;

        public override void shoot()
        {
            if(ammoLeft > 0 && cooldown <= 0)
            {
                enabled = true;
                ammoLeft -= ammoPerShoot;
                cooldown = cooldownTime;
                playShootSound();

                bool hit;
                // The wall point becomes the beam's end for drawing and the end of the enemy
                // tests, so walls block the beam.
                Vector2 shootPoint = Polygon.movingPointCollision(SnakesGame.Get.Level.Colliders, Owner.Position + getOutPosition(), Owner.Position + getOutPosition() + Owner.getShootDirection() * 100, out hit);
                target = shootPoint;

                foreach (Player p in SnakesGame.Get.Level.Players)
                {
                    if (p != Owner && !p.IsDead)
                    {
                        bool enemyHit;
                        // The beam passes through players: each opponent the segment crosses takes
                        // 0.025 times the owner's amplification, with no knockback.
                        Vector2 point = Polygon.movingPointCollision(p.Colliders, Owner.Position + getOutPosition(), shootPoint, out enemyHit);
                        if (enemyHit)
                            p.getHit(Owner.DamageAmplification * 0.025f, Vector2.Zero, point);
                    }
                }
            }
        }

        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);

            if(enabled)
            {
                // shootTime builds while the beam is on and makes the thickness pulse as 0.14 ±
                // 0.03, cycling at 7 rad/s (about every 0.9 s).
                shootTime += (float)drawParameters.gameTime.ElapsedGameTime.TotalSeconds;
                laserBeam.Position = Owner.Position + getOutPosition();
                // The X scale is the distance from the muzzle to the hit point, then the beam is
                // rotated to the aim direction.
                laserBeam.Transform = Matrix.CreateScale(new Vector3((Owner.Position + getOutPosition() - target).Length(), 0.14f + 0.03f * (float)Math.Sin(shootTime * 7), 1.0f))
                    * Matrix.CreateRotationZ(CommonTools.angleFrom(Owner.getShootDirection()));

                DrawParameters newParameters = drawParameters;
                // The beam is drawn with Blend transparency.
                newParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;
                if(!isOutPositionBlocked())
                    laserBeam.draw(newParameters);
            }
            else
                shootTime = 0;
        }
    }
}
