/*
 * Defines a throwing-knife weapon whose spinning knives stop at level geometry and hit players by
 * sweeping their own collision points. The base player-collision callback is left empty. Instead
 * each update casts a segment from every collision point's earlier position to its current one
 * against each player's colliders, hitting each player other than the owner only while that
 * player's playerHit flag is clear. loadContent must run first, since both models come from it,
 * and the weapon is drawn only while ammo remains.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Snakes
{
    public class ThrowingKnife : ShootingWeapon
    {
        class ThrowingKnifeBullet : Bullet
        {
            public ThrowingKnifeBullet()
            {
                speed = 12;
                strikeForce = 0.5f;
                damage = 0.15f;
                RemoveOnHit = false;

                setModel(bulletModel);

                // Knives stop on hitting the level and are removed one frame later through
                // onLevelCollision.
                actionOnLevelCollision = ActionOnLevelCollision.STOP;
                IncludePlayerMovement = true;
                UseMovingPointCollision = true;
                hasOwnBulletTransform = true;
                UpdateSteps = 2;

                MotionSwingComponent.BaseAlpha = 70;
            }

            protected override void updateOwnTransform()
            {
                base.updateOwnTransform();
                // Spins at 80 radians per second of life on top of the flight direction angle.
                Transform = Matrix.CreateRotationZ(CommonTools.angleFrom(MovementVector) +
                    LifeTime * 80f);
            }

            public override void update(float time)
            {
                // Taken before base.update so the sweep below runs from these earlier points to
                // the current positions.
                Vector2 [] pastPositions = MotionSwingComponent.PreviousCollisionPointsPositions;
                base.update(time);
                updateOwnTransform();

                if (MotionSwingComponent == null) return;

                // A zero first entry is treated as no earlier positions recorded, so no sweep is
                // done.
                if (pastPositions == null || pastPositions[0] == Vector2.Zero) return;

                foreach (Player player in SnakesGame.Get.Level.Players)
                {
                    for (int i = 0; i < MotionSwingComponent.CollisionPoints.Count; i++)
                    {
                        if (playerHit[player.Id] == false && player != Owner)
                        {
                            bool collides;
                            Vector2 collisionPoint = Polygon.movingPointCollision(player.Colliders, pastPositions[i],
                                MotionSwingComponent.CollisionPointsPositions[i],
                                out collides);

                            if (collides)
                            {
                                // The push is the unit direction that collision point travelled
                                // this step; strikeForce is not applied here.
                                Vector2 movementVector = MotionSwingComponent.CollisionPointsPositions[i] - pastPositions[i];
                                movementVector.Normalize();

                                player.getHit(Owner.DamageAmplification * damage, movementVector, collisionPoint);
                                playerHit[player.Id] = true;
                            }
                        }
                    }
                }
            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                base.onLevelCollision(collisionResults);
                // Removal is deferred to the next frame after the base handling of the stop.
                removeInNextFrame = true;
            }

            /// <summary>
            /// Empty so player hits come only from the sweep in update.
            /// </summary>
            public override void onPlayerCollision(Player player, List<Vector2> collisionResults)
            {
            }
        }

        private static Model weaponModel;
        private static Model bulletModel;

        public ThrowingKnife()
        {
            ammoPerShoot = 0.34f;
            cooldownTime = 0.22f;

            setModel(weaponModel);
            
            reloadTime = 0.5f;
            Accuracy = 0.3f;

            effectiveRange = 5;

            useThrowingSound();
            createExpectedBullets(10);
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Throwing_Knife");
            bulletModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Throwing_Knife");
        }

        public override ShootingWeapon.Bullet createBullet()
        {
            return new ThrowingKnifeBullet();
        }

        /// <summary>
        /// The knife in hand is hidden once no ammo remains.
        /// </summary>
        public override void draw(DrawParameters drawParameters)
        {
            if (ammoLeft > 0f)
            {
                base.draw(drawParameters);
            }
        }
    }
}
