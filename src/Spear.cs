/*
 * A melee weapon that thrusts along the owner's aim. Each state update turns attackTime into an
 * offset. The offset rises from 0 to 1 over 0.07 s, then falls back to 0 over a further 0.35 s.
 * The spear is placed along the shoot direction from that offset, and it damages only during the
 * rising phase.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Snakes
{
    class Spear : MeleeWeapon
    {
        static SoundEffect thisAttackSound;
        static Model weaponModel;

        public Spear()
            : base()
        {
            setModel(weaponModel);
            strikeForce = 3.8f;
            damage = 0.3f;
            cooldownTime = 1.1f;
            effectiveRange = 1.8f;
            attackSound = thisAttackSound;
        }

        new public static void loadContent()
        {
            weaponModel = SnakesGame.Get.Content.Load<Model>("Models/Weapons/Spear");
            thisAttackSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/Swing/swing5");
        }

        override public void updateState(float time)
        {
            base.updateState(time);
            float attackDuration = 0.07f;
            float weaponOffset;
            if (attackTime < attackDuration)
            {
                // For example, at attackTime 0.035 the offset is halfway, 0.5.
                weaponOffset = attackTime / attackDuration;
            }
            else
            {
                // For example, at attackTime 0.14 the offset is 1 − 0.07 / 0.35 = 0.8. From 0.42 s
                // on, Math.Max holds it at 0.
                weaponOffset = Math.Max(0.0f, 1.0f - (attackTime - attackDuration) / (attackDuration * 5));
            }
            // Subtracting 0.2 pulls the resting spear back. An offset of 0 gives −0.36 times the
            // direction, and an offset of 1 gives 1.44 times it.
            translation = (weaponOffset - 0.2f) * Owner.getShootDirection() * 1.8f; 
            Damaging = (attackTime < attackDuration);
            rotation = Owner.WeaponAngle;
        }

        override public void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
        }
    }
}
