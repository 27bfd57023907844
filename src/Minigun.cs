/*
 * Rapid-fire weapon with a short cooldown and a small ammo cost per shot. It spins a barrel bone
 * while firing and fires the private MinigunBullet type. loadContent must run before construction,
 * because the constructor and the bullets use the static models and sound it loads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    public class Minigun : ShootingWeapon
    {
        static SoundEffect thisShootSound;
        private static Model weaponModel;
        private static Model bulletModel;

        public Minigun()
        {
            ammoPerShoot = 0.03f;
            // A 0.04 second cooldown allows about 25 shots per second.
            cooldownTime = 0.04f;
            reloadTime = 3;
            setModel(weaponModel);
            createAdditionalBonesTransforms();
            Accuracy = 0.25f;

            shootFlashEnabled = true;
            shootFlashSize = 0.75f;
            smokeOnShootSize = 0.75f;
            doCreateSmokeOnShoot = true;

            effectiveRange = 9;

            shootSound = thisShootSound;
            IsShootSoundContinuous = true;

            createExpectedBullets(60);
        }

        private float minigunRotation;

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Minigun");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Pistol_bullet");
            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Minigun/Minigun_shoot");
        }

        public override void shoot()
        {
            base.shoot();

            // Ammo is checked after base.shoot, so the barrel turns only while ammo remains.
            if (ammoLeft > 0)
            {
                minigunRotation += 0.6f;
                // Each shot adds 0.6 radians about Z to the bone named "ROTATING", which the
                // weapon model must contain.
                bonesRotations[model.Bones["ROTATING"].Index] = Matrix.CreateRotationZ(minigunRotation);
            }
        }

        public override Bullet createBullet()
        {
            return new MinigunBullet();
        }

        /// <summary>
        /// Bullet type fired by the minigun; it is removed when it hits something and uses the
        /// shared bulletModel.
        /// </summary>
        private class MinigunBullet : Bullet
        {

            public MinigunBullet()
            {
                speed = 60f;
                strikeForce = 0.4f;
                damage = 0.04f;

                RemoveOnHit = true;
                setModel(bulletModel);

                UpdateSteps = 1;

                // The speed ends at 110, replacing the 60 assigned earlier in this constructor.
                speed = 110;

                this.MotionSwingComponent.BaseAlpha = 100;
                this.MotionSwingComponent.SwingRemoveTime = 0.8f;
            }
        }
    }
}
