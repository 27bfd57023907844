/*
 * Cluster grenade weapon. The thrown grenade bounces through the level and ignores direct player
 * contact. It detonates either after 1.8 s of flight or when its owner presses shoot again after
 * 0.35 s. Detonation causes a 2.5-radius explosion and releases 20 pre-allocated cluster bullets
 * spaced evenly around a circle. The weapon keeps a direct reference to its single pooled grenade
 * so that its update can trigger detonation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class ClusterGrenade : ShootingWeapon
    {
        private class ClusterGrenadeBullet : Bullet
        {
            /// <summary>
            /// Clusters are created once per grenade and reused on every detonation; construct
            /// resets them together with the grenade.
            /// </summary>
            const int numClusters = 20;
            Bullet[] clusters = new Bullet[numClusters];
            const float range = 2.5f;

            public ClusterGrenadeBullet()
            {
                speed = 10;
                strikeForce = 7f;
                damage = 0.15f;
                RemoveOnHit = false;
                setModel(weaponModel);

                actionOnLevelCollision = ActionOnLevelCollision.BOUNCE;
                IncludePlayerMovement = true;
                UseMovingPointCollision = false;

                for (int i = 0; i < numClusters; i++)
                {
                    clusters[i] = new ClusterGrenadeCluster();
                }
            }

            public override void construct()
            {
                base.construct();
                foreach (Bullet cluster in clusters)
                {
                    cluster.construct();
                }
            }

            public override void update(float time)
            {
                base.update(time);

                // removeInNextFrame prevents a second detonation once the grenade is already being
                // removed.
                if (LifeTime > 1.8f && !removeInNextFrame)
                {
                    detonate();
                }

                // Spin angle is the movement heading plus 10 rad per second of lifetime.
                if (MovementVector != Vector2.Zero)
                    Transform = Matrix.CreateRotationZ(CommonTools.angleFrom(MovementVector) + LifeTime * 10);
            }

            public void detonate()
            {
                removeInNextFrame = true;
                targetHit = true;
                SoundManager.Get.playSingleSound(explosionSound, 1);
                explode(range);

                //shoot clusters into all directions
                for (int clusterIndex = 0; clusterIndex < numClusters; clusterIndex++)
                {
                    Bullet cluster = clusters[clusterIndex];

                    cluster.recreatePlayerHitArray();


                    // Headings are evenly spaced, plus randomFloat() * 0.1 rad of jitter. For
                    // example, index 5 of 20 gives 5/20 * 2π ≈ 1.57 rad before jitter.
                    float dir = ((float)clusterIndex / (float)numClusters) * (float)Math.PI * 2.0F + SnakesGame.Random.randomFloat() * 0.1f;
                    // Each cluster leaves the grenade's position at 70 units along its heading.
                    cluster.MovementVector = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir)) * 70;

                    cluster.Position = Position;

                    SnakesGame.Get.Level.addGameObject(cluster);
                    cluster.UpdateSteps = 1;

                    cluster.MotionSwingComponent.SwingRemoveTime = 1.0f;
                    cluster.MotionSwingComponent.BaseAlpha = 70;
                    
                    // Cluster hits are credited to the thrower, and because hitOwner is set they
                    // can hit the thrower too.
                    cluster.Owner = this.Owner;
                }

            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                base.onLevelCollision(collisionResults);
            }

            /// <summary>
            /// Empty on purpose in effect: touching a player neither damages nor stops the grenade,
            /// so harm comes only from explode and the clusters.
            /// </summary>
            public override void onPlayerCollision(Player player, List<Vector2> collisionResults)
            {
            }
        }

        private ClusterGrenadeBullet bullet;

        private class ClusterGrenadeCluster : Bullet
        {
            public ClusterGrenadeCluster()
            {
                speed = 60;
                strikeForce = 2;
                damage = 0.1f;
                RemoveOnHit = true;
                setModel(bulletModel);
                hitOwner = true;
                IsAffectedByGravity = true;
            }
        }

        private static SoundEffect explosionSound;
        private static Model weaponModel;                
        private static Model bulletModel;

        public ClusterGrenade()
        {
            ammoPerShoot = 1;
            cooldownTime = 0.2f;
            setModel(weaponModel);
            effectiveRange = 7;
            useThrowingSound();
            reloadTime = 2.5f;
            createExpectedBullets(1);
            // The pool holds one grenade; the cast holds because createBullet builds a
            // ClusterGrenadeBullet.
            bullet = (ClusterGrenadeBullet)bulletsList[0];
        }

        /**
         * If shot button is pressed again in the given time frame after shooting the grendade,
         * the granade explodes immediately.
         */ 
        public override void update(float time)
        {
            // While the grenade is live, the base weapon update is skipped. A shoot press after
            // 0.35 s of flight detonates the grenade instead, and a press earlier than that has no
            // effect here.
            if (!bullet.MarkedForRemove)
            {
                if (Owner.Controller.Shoot && bullet.LifeTime > 0.35f)
                {
                    bullet.detonate();
                }
            }
            else
            {
                base.update(time);
            }
        }

        new public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Cluster");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Cluster_bullet");

            explosionSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/ClusterGrenade/clustergrenade_explode");
        }

        public override Bullet createBullet()
        {            
            return new ClusterGrenadeBullet();
        }

        public override void draw(DrawParameters drawParameters)
        {
            // The weapon model is hidden when no ammo is left.
            if (ammoLeft > 0)
            {
                base.draw(drawParameters);
            }
        }
    }
}
