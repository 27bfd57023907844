/*
 * A rapid-fire gun. Each shot uses 0.13 ammo and fires a fast, weak bullet that disappears on its
 * first hit. Shots come with a muzzle flash, smoke and the shared shooting sound. The models and
 * sound are statics filled by loadContent, which must run before a Pistol or its bullet is
 * constructed because the constructors copy them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class Pistol : ShootingWeapon
    {
        public static SoundEffect thisShootSound;
        private static Model weaponModel;
        private static Model bulletModel;

        public Pistol()
            : base()
        {
            // At 0.13 per shot, one unit of ammo covers 7 shots (7 × 0.13 = 0.91).
            ammoPerShoot = 0.13f;
            cooldownTime = 0.2f;
            setModel(weaponModel);
            shootFlashEnabled = true;
            shootFlashSize = 0.5f;
            doCreateSmokeOnShoot = true;
            smokeOnShootSize = 0.6f;
            effectiveRange = 10;
            shootSound = thisShootSound;
            createExpectedBullets(10);
        }

        new public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/pistol");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/pistol_bullet");
            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Pistol/pistol_shoot");
        }

        public override Bullet createBullet()
        {
            return new PistolBullet();
        }

        class PistolBullet : Bullet
        {
            public PistolBullet()
                : base()
            {
                // At speed 60, the bullet is 6 times faster than the dynamite charge, and its
                // damage of 0.07 is about a tenth of the charge's.
                speed = 60.0f;
                strikeForce = 2.0f;
                damage = 0.07f;
                RemoveOnHit = true;
                setModel(bulletModel);
                // These settings tune the bullet's motion trail: its starting alpha and how long
                // the trail takes to fade.
                MotionSwingComponent.BaseAlpha = 100;
                MotionSwingComponent.SwingRemoveTime = 0.8f;
            }
        }
    }
}
