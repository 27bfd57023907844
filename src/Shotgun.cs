/*
 * Shotgun weapon that replaces the standard single-bullet shot with a volley of 10 pellets per
 * trigger pull. Each volley costs 0.5 ammo. It takes pellets from the shared bullet pool, fires
 * them from the muzzle, and scales each pellet's speed by a random factor. The pool starts with 20
 * pellets, which is two volleys' worth.
 */
namespace Snakes
{
    public class Shotgun : ShootingWeapon
    {
        /// <summary>
        /// Pellets per volley.
        /// </summary>
        const int numBullets = 10;

        private Bullet[] bullets = new Bullet[numBullets];
        private static Microsoft.Xna.Framework.Audio.SoundEffect thisShootSound;
        private static Microsoft.Xna.Framework.Graphics.Model weaponModel;
        private static Microsoft.Xna.Framework.Graphics.Model bulletModel;

        class ShotgunBullet : Bullet
        {
            public ShotgunBullet()
            {
                speed = 40;
                strikeForce = 0.8f;
                damage = 0.032f;
                RemoveOnHit = true;
                setModel(bulletModel);

                MotionSwingComponent.BaseAlpha = 50;
                MotionSwingComponent.SwingRemoveTime = 0.5f;
                UseMovingPointCollision = true;

                // One collision step per update, with moving-point collision so that each pellet
                // is checked along its path.
                UpdateSteps = 1;
            }
        }

        public Shotgun()
        {
            // Half an ammo unit is spent per volley.
            ammoPerShoot = 0.5f;
            cooldownTime = 0.5f;
            Accuracy = 0.35f;
            reloadTime = 2.4f;
            setModel(weaponModel);
            shootFlashEnabled = true;
            doCreateSmokeOnShoot = true;
            smokeOnShootSize = 4;
            effectiveRange = 6;
            shootSound = thisShootSound;
            // 20 pooled pellets, enough for two volleys before the pool must grow.
            createExpectedBullets(20);
        }

        public override void shoot()
        { 
            //if the player has ammo and has finished shooting
            if (ammoLeft > 0 && cooldown <= 0)
            {
                ammoLeft -= ammoPerShoot;
                cooldown = cooldownTime;
                playShootSound();

                //shoot manuelly, not using ShootingWeapon.shoot
                for (int i = 0; i < numBullets; i++)
                {
                    //get a bullet
                    Bullet bullet = bullets[0];
                    // Reuses the first pooled bullet marked for removal; the pool grows only when
                    // every bullet is in flight.
                    foreach (Bullet b in bulletsList)
                    {
                        if (b.MarkedForRemove)
                        {
                            bullet = b;
                            bullet.construct();
                            break;                            
                        }
                    }
                    if (bullet == null)
                    {
                        bullet = createBullet();
                        bullet.construct();
                        bulletsList.Add(bullet);
                    }

                    //init bullet
                    // getOutPosition is relative to the owner, so the owner's position is added to
                    // get the world muzzle point.
                    bullet.Position = getOutPosition() + Owner.Position;                    
                    bullet.shoot(Owner);
                    //reduce speed
                    bullet.MovementVector *= SnakesGame.Random.randomFloat() * 0.3f + 0.7f;
                }

                // didShoot is set and muzzle smoke is emitted once per volley, not once per
                // pellet.
                didShoot = true;
                createSmokeOnShoot();
            }
        }

        new public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("Models/Weapons/Shotgun");
            bulletModel = SnakesGame.Get.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("Models/Weapons/cluster_bullet");
            thisShootSound = SnakesGame.Get.Content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Weapons/Shotgun/Shotgun_shoot");
        }        
        
        public override Bullet createBullet()
        {
            return new ShotgunBullet();
        }
    }
}
