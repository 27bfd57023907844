/*
 * Drives a heavy melee swing: a fast forward strike, then a slower return to rest.
 * MeleeWeapon.update calls updateState once per substep after advancing attackTime, then builds
 * the transform from rotation and translation, and deals damage only while Damaging is set. The
 * constructor reads the static model and sound, so loadContent must run before any Battlehammer is
 * built.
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
    class Battlehammer : MeleeWeapon
    {
        /// <summary>
        /// Maps swing progress 0..1 to an offset of 0 down to -0.4π radians (-72°) from the base
        /// angle.
        /// </summary>
        private float swingAngle(float swingProgress)
        {
            return (float)(swingProgress * Math.PI * -0.4f);
        }

        static SoundEffect thisAttackSound;
        static Model weaponModel;

        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Battlehammer");
            thisAttackSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/swing/swing3");
        }

        public Battlehammer()
        {
            setModel(weaponModel);

            strikeForce = 4.5f;
            damage = 0.26f;
            cooldown = 1.00f;
            EffectiveRange = 1.3f;

            attackSound = thisAttackSound;

        }

        public override void updateState(float time)
        {
            base.updateState(time);

            // The strike lasts hitTime and the return lasts five times as long. For example,
            // attackTime 0.05 gives progress 0.5, and attackTime 0.35 gives 1 - 0.25/0.5 = 0.5 on
            // the way back. From 0.6 s on, progress clamps to 0, and so does the infinite
            // attackTime of an idle weapon.
            float hitTime = 0.1f;

            float angle = 0;
            float baseAngle = MathHelper.PiOver2;

            float swingProgress;
            if (attackTime < hitTime)
                swingProgress = attackTime / hitTime;
            else
                swingProgress = Math.Max(0, 1.0f - (attackTime - hitTime) / (5 * hitTime));

            angle = baseAngle + swingAngle(swingProgress);

            // Pushes the head out along the aim by up to one unit at full progress.
            translation = (swingProgress * Owner.getShootDirection());

            // Hits land only during the forward strike, not on the return.
            Damaging = attackTime < hitTime;

            rotation = Owner.WeaponAngle + angle;
        }

        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
        }
    }
}
