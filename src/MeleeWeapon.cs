/*
 * Base for close-range weapons. shoot starts a swing once the cooldown has passed. update splits
 * each frame into updateSteps substeps; each advances attackTime, lets the subclass's updateState
 * set rotation, translation and Damaging, rebuilds the transform, moves the swing's collision
 * points and deals damage. Hits are tested along the path each point swept since the last substep,
 * so fast swings do not pass through players. playerHit allows one hit per player per swing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Snakes
{
    class MeleeWeapon : Weapon
    {
        protected float cooldown;
        protected float cooldownTime;
        protected float damage;
        protected float attackTime;
        protected float strikeForce = 1;

        protected SoundEffect attackSound;

        bool[] playerHit;
        protected float rotation;

        bool damaging;
        protected Vector2 translation;



        protected MotionSwingComponent motionSwingComponent;

        protected int updateSteps = 8;

        public MeleeWeapon()
        {
            RotateOnTargeting = false;

            // Infinity lets the first shoot pass the cooldown check and starts attackTime as an
            // already finished swing.
            cooldown = Single.PositiveInfinity;
            cooldownTime = 1;
            attackTime = Single.PositiveInfinity;
            damage = 0.1f;
            // Indexed by player Id and sized from the current player count.
            playerHit = new bool[SnakesGame.Get.PlayersCount];

            motionSwingComponent = new MotionSwingComponent(this);

            Accuracy = 0;
        }

        public override void setModel(Model model)
        {
            base.setModel(model);
            // Collision points are read from every model set; the component exists before a
            // subclass constructor calls setModel.
            motionSwingComponent.readCollisionPoints(model);
        }

        public override void shoot()
        {
            // With the default cooldownTime of 1, a new swing can start once more than one second
            // has passed since the last.
            if (cooldown > cooldownTime)
            {
                cooldown = 0;
                attackTime = 0;
                resetHits();

                playAttackSound();
            }
        }

        public void playAttackSound()
        {
            SoundManager.Get.playSingleSound(attackSound, 1.0f);
        }

        protected bool Damaging
        {
            get { return damaging; }
            set
            { damaging = value; }
        }

        public virtual void updateState(float time)
        {

        }

        /// <summary>
        /// Rebuilds the swing component and resets the timers, so the weapon is ready to swing as
        /// soon as it becomes active.
        /// </summary>
        public override void setActive()
        {
            motionSwingComponent.construct();
            cooldown = Single.PositiveInfinity;
            attackTime = Single.PositiveInfinity;

        }

        public override void update(float time)
        {
            // The cooldown advances once per frame by the full frame time, outside the substeps.
            cooldown += time;

            // Saves the last position before snapping to the owner.
            motionSwingComponent.PreviousPosition = Position;
            Position = Owner.Position;

            bool oneStepDamaging = false;
            int damageDoneSteps = 0;

            // For example, a 1/60 s frame with 8 substeps gives about 2.08 ms per substep.
            float timeStep = time / updateSteps;
            for (int i = 0; i < updateSteps; i++)
            {

                base.update(timeStep);

                // attackTime stops growing once it reaches cooldownTime, so a subclass's swing
                // phases must finish within cooldownTime. The Battlehammer's swing ends at 0.6 s.
                if (attackTime < cooldownTime)
                    attackTime += timeStep;

                updateState(timeStep);

                // Applies the weapon's own rotation first, then the owner's transform, then the
                // swing translation and a 0.25 lift in Z.
                Transform = Matrix.CreateRotationZ(rotation) * Owner.Transform * Matrix.CreateTranslation(translation.toVector3()) * Matrix.CreateTranslation(new Vector3(0, 0, 0.25f));

                if (Damaging)
                    damageDoneSteps++;

                motionSwingComponent.IsOwnerDamaging = damaging;
                motionSwingComponent.updateCollisionPoints(timeStep);

                dealDamage();

                oneStepDamaging = oneStepDamaging || Damaging;
            }

            // If any substep was damaging, the component is given the count of damaging substeps;
            // otherwise its previous position is zeroed.
            if (oneStepDamaging)
                motionSwingComponent.fixPreviousUpdate(damageDoneSteps);
            else
                motionSwingComponent.PreviousPosition = Vector2.Zero;

        }

        protected void resetHits()
        {
            playerHit = new bool[SnakesGame.Get.PlayersCount];
        }

        public void dealDamage()
        {
            // A swept test needs both endpoints, so nothing is dealt before the first positions
            // exist.
            if (motionSwingComponent.PreviousCollisionPointsPositions == null)
                return;

            if (!damaging)
                return;

            foreach (Player player in SnakesGame.Get.Level.Players)
                for (int i = 0; i < motionSwingComponent.CollisionPoints.Count; i++)
                    if (!playerHit[player.Id] && player != Owner)
                    {
                        bool hit;
                        Vector2 hitPoint = Polygon.movingPointCollision(player.Colliders, motionSwingComponent.PreviousCollisionPointsPositions[i], motionSwingComponent.CollisionPointsPositions[i], out hit);

                        if (hit)
                        {
                            Vector2 strikeDir = motionSwingComponent.CollisionPointsPositions[i] - motionSwingComponent.PreviousCollisionPointsPositions[i];
                            strikeDir.Normalize();
                            // Damage grows with owner speed: a speed of 15 doubles it. Knockback
                            // is strikeForce × 2.5 along the swing direction plus 40% of the
                            // owner's movement, so 11.25 for the Battlehammer.
                            player.getHit(Owner.DamageAmplification * damage * (1 + Owner.MovementVector.Length() / 15), strikeForce * strikeDir * 2.5f + Owner.MovementVector * 0.4f, hitPoint);
                            playerHit[player.Id] = true;
                        }
                    }
        }

        public override void draw(DrawParameters drawParameters)
        {
            motionSwingComponent.draw(drawParameters);
            base.draw(drawParameters);
        }

        public override float getAmmoBarValue()
        {
            // The bar fills from 0 to 1 over cooldownTime after a swing; an infinite idle cooldown
            // shows as 1.
            return Math.Min(cooldown / cooldownTime, 1);
        }

        public override void ammoCollected()
        {

        }
    }
}
