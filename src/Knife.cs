/*
 * A short-range melee knife that jabs out along the owner's shoot direction and deals damage only
 * during the first 0.05 seconds of an attack.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    class Knife : MeleeWeapon
    {
        public Knife() : base()
        {
            setModel(weaponModel);
            strikeForce = 0.3f;
            damage = 0.15f;
            cooldownTime = 0.22f;
            effectiveRange = 0.8f;
            attackSound = thisAttackSound;
        }

        static SoundEffect thisAttackSound;
        static Model weaponModel;
        public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Knife");
            thisAttackSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Swing/swing4");
        }

        public override void updateState(float time)
        {
            base.updateState(time);
            float hitTime = 0.05f;
            float scale;
            // The jab reaches out over 0.05 s, then pulls back over 0.25 s: at attackTime 0.15 the
            // scale is 1 - 0.1/0.25 = 0.6, and from 0.3 s on it stays 0.
            if (attackTime < hitTime)
            {
                scale = attackTime / hitTime;
            }
            else
            {
                scale = Math.Max(0,1-(attackTime-hitTime)/(5*hitTime));
            }
            // The 0.2 shift rests the blade behind the owner: scale 1 places it 0.896 along the
            // shoot direction, and scale 0 places it at -0.224.
            translation = (scale-0.2f) * Owner.getShootDirection() * 1.12f;
            Damaging = attackTime < hitTime;
            rotation = Owner.WeaponAngle;
        }

        public override void draw(DrawParameters drawParameters)
        {
                 
            base.draw(drawParameters);
        }
    }
}
