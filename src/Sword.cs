/*
 * Sets up a sword as a melee weapon and animates its swing in updateState: a fast 0.08-second
 * forward arc during which it deals damage, then a return five times as long. The constructor
 * copies the static model and sound, so loadContent must run before any Sword is made.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    class Sword : MeleeWeapon
    {
        private static SoundEffect thisAttackSound;
        private static Model weaponModel;

        public Sword()
        {
            setModel(weaponModel);
            strikeForce = 2.5f;
            damage = 0.24f;
            cooldown = 1f;
            effectiveRange = 1.3f;
            attackSound = thisAttackSound;
        }

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Sword");
            thisAttackSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Swing/swing1");
        }

        private float swingAngle(float swingProgress)
        {
            // Progress from 0 to 1 maps to an offset from 0 down to -0.8π, a swing of 144 degrees.
            return (float)(swingProgress * Math.PI * (-0.8f));
        }

        public override void updateState(float time)
        {
            base.updateState(time);

            float swingDuration = 0.08f;

            float swingProgress = 0f;
            
            float angle = 0f;

            // 108 degrees
            float baseAngle = 1.8849558f;

            if (attackTime < swingDuration)
            {
                // Halfway through, at attackTime 0.04, the angle is 1.885 - 0.4π ≈ 0.628 radians.
                swingProgress = attackTime / swingDuration;
            }
            else
            {
                // back home
                float backTime = 5f * swingDuration;

                // The return takes 0.4 seconds: at attackTime 0.28, progress is 1 - 0.2 / 0.4 =
                // 0.5. From 0.48 on, progress stays clamped at 0, which leaves the blade at its
                // 108-degree base angle.
                swingProgress = Math.Max(0f, 1f - (attackTime - swingDuration) / backTime);
            }

            angle = baseAngle + swingAngle(swingProgress);

            // Damage applies only during the forward arc, not on the way back.
            Damaging = attackTime < swingDuration;

            rotation = Owner.WeaponAngle + angle;
        }

        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
        }
    }
}
