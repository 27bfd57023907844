/*
 * Continuous short-range beam weapon that fires no bullets. Each call to shoot spends ammo and
 * finds where the ray ends: at a wall, at 4 units ahead, or at a player in range. It damages every
 * living opponent within 4 units, inside a 45-degree cone and with a clear line from the muzzle.
 * It then builds a jagged chain of rayPoints and adds brief lights along it. update clears enabled
 * after the base update, so draw renders the beam only in frames where shoot ran after update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    public class TeslaCoil : ShootingWeapon
    {
        static SoundEffect thisShootSound;

        /// <summary>
        /// Five points give four drawn beam segments.
        /// </summary>
        private const int numRayPoints = 5;
        private static Model rayModel;
        private static Model weaponModel;
        private DrawableObject rayElement;

        private bool enabled = false;

        private Vector2[] rayPoints = new Vector2[numRayPoints];

        public TeslaCoil()
        {
            ammoPerShoot = 0.02f;
            // With no cooldown, the beam fires on every call while ammo remains.
            cooldownTime = 0f;
            setModel(weaponModel);
            reloadTime = 2.7f;

            rayElement = new DrawableObject();
            rayElement.setModel(rayModel);

            effectiveRange = 4.0f;

            shootSound = thisShootSound;
            IsShootSoundContinuous = true;           
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/tesla");
            rayModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/ray");
            thisShootSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/TeslaCoil/teslacoil_shoot");
        }

        public override Bullet createBullet()
        {
            // No bullets are created; shoot applies damage directly.
            return null;
        }

        public override void update(float time)
        {
            base.update(time);
            enabled = false;
        }

        public override void shoot()
        {
            if (ammoLeft > 0 && cooldown <= 0)
            {
                enabled = true;

                ammoLeft -= ammoPerShoot;
                cooldown = cooldownTime;
                // This local 4 sets the range used by the ray and hit checks below.
                float effectiveRange = 4f;

                playShootSound();

                bool intersects;
                // if other block intersects near enough, let the ray shoot at the place where it hits the block
                Vector2 rayEnd = Polygon.movingPointCollision(SnakesGame.Get.Level.Colliders, Owner.Position + getOutPosition(), Owner.Position + getOutPosition() + Owner.getShootDirection() * 100, out intersects);
                // The ray is cast 100 units ahead. If it hits nothing, or hits a wall 4 or more
                // units from the owner, the end is placed 4 units in front of the muzzle instead.
                if (!intersects || (rayEnd - Owner.Position).Length() >= effectiveRange)
                {
                    // let the ray shoot at some place in front of the player if he doesn't hit anything near
                    rayEnd = Owner.Position + getOutPosition() + Owner.getShootDirection() * effectiveRange;
                }

                // we don't want the ray from the inside of the wall
                bool outPositionBlocked = isOutPositionBlocked();

                // Every qualifying player is hit, while rayEnd moves to the last such player in
                // list order.
                foreach (Player player in SnakesGame.Get.Level.Players)
                {
                    if (player != Owner && !player.IsDead && !outPositionBlocked)
                    {
                        // Line of sight runs from the muzzle to the player, so a wall in between
                        // skips that player.
                        Polygon.movingPointCollision(SnakesGame.Get.Level.Colliders, Owner.Position + getOutPosition(), player.Position, out intersects);
                        if (!intersects)
                        {
                            // if a player is behind this weapon between it and the maximum effective range, then let it do damage to him
                            if ((player.Position - (Owner.Position + getOutPosition())).Length() < effectiveRange 
                                && CommonTools.angleDistance(Owner.getShootAngle(), CommonTools.angleFrom(player.Position - (Owner.Position + getOutPosition()))) < (float)Math.PI / 4)
                            {
                                rayEnd = player.Position;
                                // Damage is 0.0095 times the owner's amplification for each call,
                                // with the hit point scattered slightly around the player.
                                player.getHit(Owner.DamageAmplification * 0.0095f, Vector2.Zero, rayEnd + (SnakesGame.Random.randomVector2() - new Vector2(0.5f, 0.5f)) * 0.3f);
                            }
                        }

                    }
                }

                // When the muzzle is inside a wall, the ray collapses to the muzzle, matching the
                // earlier step where no player is hit.
                if (outPositionBlocked)
                {
                    rayEnd = getOutPosition() + Owner.Position;
                }

                rayPoints[0] = Owner.Position + getOutPosition();
                for (int i = 1; i < numRayPoints; i++)
                {
                    // Points are spaced evenly from the muzzle to rayEnd and randomly offset; for
                    // example, i = 2 lies at the halfway point. The last point is offset too, so
                    // the beam ends near rayEnd rather than exactly on it.
                    rayPoints[i] = (rayEnd - rayPoints[0]) * i / (numRayPoints - 1) + rayPoints[0]
                        + SnakesGame.Random.randomVector2() - new Vector2(0.5f, 0.5f);
                }

                // With five points this loop runs twice, placing lights at rayPoints[2] and
                // rayPoints[4], the middle and the end.
                for (int i = 0; i < numRayPoints - 3; i++)
                {
                    PointLight pointLight = new PointLight();
                    pointLight.position = rayPoints[2 * (i + 1)].toVector3();
                    pointLight.color = new Vector3(1f, 1f, 1f);
                    pointLight.range = 2 * SnakesGame.Random.randomFloat() + 2f;
                    pointLight.duration = 0.02f;
                    pointLight.isOneFrame = true;
                    pointLight.oneFrameValue = 0.35f;

                    // A light is silently dropped when every light slot is busy.
                    Level.Get.addLight(pointLight);
                }
            }
        }

        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);

            // The start is recomputed from the owner's current position, so the beam stays
            // attached to the muzzle.
            rayPoints[0] = Owner.Position + getOutPosition();
            // A new random thickness on each draw makes the beam flicker.
            float extraLength = SnakesGame.Random.randomFloat() * 0.75f + 0.25f;

            if (enabled)
            {
                for (int i = 0; i < numRayPoints - 1; i++)
                {
                    // displace the rays a bit, otherwise they are etc. perfect
                    Vector2 displacedStart = rayPoints[i] + (rayPoints[i] - rayPoints[i + 1]) * 0.07f;
                    // The element is stretched along X to the segment's length, thinned on Y, and
                    // rotated to the segment's angle.
                    rayElement.Transform =
                        Matrix.CreateScale(new Vector3((rayPoints[i + 1] - displacedStart).Length(), extraLength * 0.25f, 1f))
                        * Matrix.CreateRotationZ(CommonTools.angleFrom(rayPoints[i + 1] - displacedStart));

                    rayElement.Position = rayPoints[i];

                    drawParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;
                    rayElement.draw(drawParameters);
                }
            }
        }
    }
}
