/*
 * Defines a sword whose updateState animates a swing out and back and turns on damage only while
 * the blade moves. The attack timeline runs in 0.13 s phases: forward swing, hold, back swing,
 * rest. Hit records are reset once when the forward swing ends, so the back swing can hit the same
 * players again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    class Katana : MeleeWeapon
    {
        private static SoundEffect thisAttackSound;

        private static Model weaponModel;

        public Katana()
        {
            setModel(weaponModel);
            effectiveRange = 1.3f;
            attackSound = thisAttackSound;
            // Starting past all swing phases leaves the blade at rest until an attack begins.
            attackTime = 10;
            damage = 0.11f;
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/katana");
            thisAttackSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Swing/swing2");
        }

        private float swingAngle(float swingProgress)
        {
            // Maps progress 0..1 to 0..270 degrees in radians.
            return (float)(swingProgress * Math.PI * 1.5f);
        }

        private bool backSwingDone;

        public override void shoot()
        {
            // Re-arms the hit reset only when the cooldown has elapsed, so a press during cooldown
            // leaves the current swing's state alone.
            if (cooldown >= cooldownTime)
            {
                backSwingDone = false;
            }

            base.shoot();
        }

        public override void updateState(float time)
        {
            base.updateState(time);

            float swingTime = 0.13f;
            float addRotation = 0;
            float initialAngle = -(float)Math.PI * 3f / 4f;

            if (attackTime < swingTime)
            {
                // With the initial offset the blade sweeps from -135 to +135 degrees relative to
                // the aim.
                addRotation = initialAngle + swingAngle(attackTime / swingTime);
            }
            else if (attackTime < swingTime * 2)
            {
                addRotation = initialAngle + swingAngle(1f);
            }
            else if (attackTime < swingTime * 3)
            {
                // Progress runs back from 1 to 0: at attackTime 0.26 it is 2−1=1, at 0.39 it is
                // 2−2=0.
                addRotation = initialAngle + swingAngle(2f - (attackTime - swingTime) / swingTime);
            }
            else
            {
                addRotation = initialAngle;
            }

            if (attackTime > swingTime && backSwingDone == false)
            {
                backSwingDone = true;
                resetHits();
            }

            Damaging = attackTime < swingTime ||
                (attackTime > 2f * swingTime && attackTime < 3f * swingTime);

            rotation = Owner.WeaponAngle + addRotation;
        }

        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
        }
    }
}
