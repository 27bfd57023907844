/*
 * Sets up ShootingWeapon as a rapid-fire weapon with a looping shot sound, smoke and muzzle flash,
 * plus its own bullet type. Uzi.loadContent must run before any Uzi is built, because both
 * constructors use its static models and sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    public class Uzi : ShootingWeapon
    {
        static SoundEffect thisShootSound;
        private static Model weaponModel;
        private static Model bulletModel;

        public Uzi() 
        {
            // About 17 shots per magazine at most one per 0.06 s, so a full magazine lasts roughly
            // one second of firing.
            ammoPerShoot = 0.06f;
            cooldownTime = 0.06f;
            Accuracy = 0.25f;

            setModel(weaponModel);

            shootFlashEnabled = true;
            shootFlashSize = 0.4f;
            doCreateSmokeOnShoot = true;
            smokeOnShootSize = 0.4f;
            effectiveRange = 6;

            // Set first because IsShootSoundContinuous creates its looping instance from it.
            shootSound = thisShootSound;
            IsShootSoundContinuous = true;

            // 30 pooled bullets, close to two magazines of 17, before the pool has to grow.
            createExpectedBullets(30);
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/uzi");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/pistol_bullet");

            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Uzi/uzi_shoot");
        }

        public override ShootingWeapon.Bullet createBullet()
        {
            return new UziBullet();
        }

        class UziBullet : ShootingWeapon.Bullet
        {
            public UziBullet()
                : base()
            {
                speed = 40;

                strikeForce = 0.4f;
                damage = 0.03f;
                RemoveOnHit = true;

                setModel(bulletModel);

                MotionSwingComponent.BaseAlpha = 100;
                MotionSwingComponent.SwingRemoveTime = 0.8f;

                // One movement and collision step per update.
                UpdateSteps = 1;
            }
        }
    }
}
