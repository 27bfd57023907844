/*
 * Base for the game's weapons plus a static catalog mapping numeric weapon ids to display names,
 * kinds and concrete classes. loadContent must fill the catalog before any lookup;
 * getWeaponsByType filters it by kind, in story mode only among ids unlocked by StoryMode
 * progress, and nextWeapon steps through that filtered list. createWeaponById builds the matching
 * subclass. Each instance adds an owner, accuracy, range and a pivot point read from the model's
 * PIVOT bone to DrawableObject's rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;

namespace Snakes
{
    public abstract class Weapon : DrawableObject
    {
        public abstract void shoot();
        public abstract void ammoCollected();
        public abstract float getAmmoBarValue();

        public enum Type
        {
            Primary,
            Secondary,
            Melee
        }

        public struct WeaponDescription
        {
            public string name;
            public int id;
            public Type type;

            public WeaponDescription(string name, int id, Type type)
            {
                this.name = name;
                this.id = id;
                this.type = type;
            }
        }

        /// <summary>
        /// loadContent lists ids 1 to 9 as Primary, 10 to 14 as Secondary and 15 to 19 as Melee;
        /// values must stay unique, since lookups take the first entry that matches.
        /// </summary>
        public const int ClusterGrenade = 1;
        public const int Dynamite = 2;
        public const int Flamethrower = 3;
        public const int Laser = 4;
        public const int Minigun = 5;
        public const int RocketLauncher = 6;
        public const int Shotgun = 7;
        public const int SniperRifle = 8;
        public const int TeslaCoil = 9;

        public const int Crossbow = 10;
        public const int Pistol = 11;
        public const int Shuriken = 12;
        public const int ThrowingKnife = 13;
        public const int Uzi = 14;

        public const int Battlehammer = 15;
        public const int Katana = 16;
        public const int Knife = 17;
        public const int Spear = 18;
        public const int Sword = 19;

        private Player owner;
        private Vector2 pivotPosition;
        private float accuracy;
        private bool rotateOnTargeting;
        protected float effectiveRange;

        /// <summary>
        /// Null until loadContent; its insertion order is the order weapons are listed and stepped
        /// through, not id order.
        /// </summary>
        private static List<WeaponDescription> weaponsDescriptions;

        /// <summary>
        /// Reused as the return value: in story mode it is cleared and refilled, so a list returned
        /// earlier changes under its holder; outside story mode a fresh list is made each call.
        /// </summary>
        private static List<WeaponDescription> weaponsByTypeResult = new List<WeaponDescription>();
        public static List<WeaponDescription> getWeaponsByType(Type type, bool isStoryMode)
        {
            if (isStoryMode == false)
            {
                weaponsByTypeResult = new List<WeaponDescription>(
                    weaponsDescriptions.FindAll(description => description.type == type)
                    );
            }
            else
            {
                weaponsByTypeResult.Clear();
                // The tier passed is StoryMode's UnlockedLevels minus one, and results follow
                // unlock order, e.g. Secondary at tier 1 gives Crossbow, Shuriken, Throwing Knife,
                // Uzi, Pistol.
                List<int> weapons = getUnlockedWeaponsForLevel(StoryMode.Get.UnlockedLevels - 1);
                foreach (int id in weapons)
                {
                    Weapon.WeaponDescription description = getDescriptionById(id);
                    if (description.type == type)
                    {
                        weaponsByTypeResult.Add(description);
                    }
                }
            }
            return weaponsByTypeResult;
        }

        private static List<int> getUnlockedWeaponsForLevelResult = new List<int>();
        /// <summary>
        /// Tiers are cumulative: level 0 unlocks 4 ids, 1 brings 10, 2 brings 13, 3 brings 16 and 4
        /// or more all 19; a negative level gives an empty list. Level 0 holds no Primary weapon.
        /// The same list object is cleared and returned on every call.
        /// </summary>
        public static List<int> getUnlockedWeaponsForLevel(int level)
        {
            getUnlockedWeaponsForLevelResult.Clear();
            if (level >= 0)
            {
                getUnlockedWeaponsForLevelResult.Add(Crossbow);
                getUnlockedWeaponsForLevelResult.Add(Shuriken);
                getUnlockedWeaponsForLevelResult.Add(ThrowingKnife);
                getUnlockedWeaponsForLevelResult.Add(Sword);
            }
            if (level >= 1)
            {
                getUnlockedWeaponsForLevelResult.Add(Shotgun);
                getUnlockedWeaponsForLevelResult.Add(Dynamite);
                getUnlockedWeaponsForLevelResult.Add(Flamethrower);
                getUnlockedWeaponsForLevelResult.Add(Uzi);
                getUnlockedWeaponsForLevelResult.Add(Pistol);
                getUnlockedWeaponsForLevelResult.Add(Knife);
            }
            if (level >= 2)
            {
                getUnlockedWeaponsForLevelResult.Add(SniperRifle);
                getUnlockedWeaponsForLevelResult.Add(ClusterGrenade);
                getUnlockedWeaponsForLevelResult.Add(Battlehammer);
            }
            if (level >= 3)
            {
                getUnlockedWeaponsForLevelResult.Add(RocketLauncher);
                getUnlockedWeaponsForLevelResult.Add(Minigun);
                getUnlockedWeaponsForLevelResult.Add(Katana);
            }
            if (level >= 4)
            {
                getUnlockedWeaponsForLevelResult.Add(Laser);
                getUnlockedWeaponsForLevelResult.Add(TeslaCoil);
                getUnlockedWeaponsForLevelResult.Add(Spear);
            }
            return getUnlockedWeaponsForLevelResult;
        }

        public static WeaponDescription getDescriptionById(int id)
        {
            // First throws InvalidOperationException when no entry has the id.
            return weaponsDescriptions.First(description => description.id == id);
        }

        /// <summary>
        /// Searches the filtered list of the id's kind for its index; an id missing from that list,
        /// such as a locked one in story mode, runs the search past the end and throws. The step
        /// goes through CommonTools.positiveMod with the list count; e.g. outside story mode
        /// Dynamite is index 0 of Primary, so direction 1 returns Flamethrower.
        /// </summary>
        public static int nextWeapon(int id, int direction, bool isStoryMode)
        {
            List<WeaponDescription> descriptions = getWeaponsByType(getDescriptionById(id).type, isStoryMode);
            int index = 0;
            while (descriptions[index].id != id)
            {
                index++;
            }
            return descriptions[CommonTools.positiveMod(index + direction, descriptions.Count )].id;
        }

        /// <summary>
        /// Covers each id constant; any other value is reported through Trace.Fail and null is
        /// returned.
        /// </summary>
        public static Weapon createWeaponById(int id)
        {
            switch (id)
            {
                case ClusterGrenade:
                    return new ClusterGrenade();
                case Dynamite:
                    return new Dynamite();
                case Flamethrower:
                    return new Flamethrower();
                case Weapon.Laser:
                    return new Laser();
                case Weapon.Minigun:
                    return new Minigun();
                case Weapon.RocketLauncher:
                    return new RocketLauncher();
                case Weapon.Shotgun:
                    return new Shotgun();
                case Weapon.SniperRifle:
                    return new SniperRifle();
                case Weapon.TeslaCoil:
                    return new TeslaCoil();
                case Crossbow:
                    return new Crossbow();
                case Pistol:
                    return new Pistol();
                case Shuriken:
                    return new Shuriken();
                case ThrowingKnife:
                    return new ThrowingKnife();
                case Uzi:
                    return new Uzi();
                case Battlehammer:
                    return new Battlehammer();
                case Katana:
                    return new Katana();
                case Knife:
                    return new Knife();
                case Spear:
                    return new Spear();
                case Sword:
                    return new Sword();
            }
            Trace.Fail("Incorrect weapon id");
            return null;
        }

        /// <summary>
        /// Empty by default; subclasses override it.
        /// </summary>
        public virtual void setActive()
        {

        }

        public static void loadContent()
        {
            // Rebuilds the catalog from scratch, so a repeat call replaces earlier entries rather
            // than duplicating them.
            weaponsDescriptions = new List<WeaponDescription>();

            // PRIMARY
            weaponsDescriptions.Add(new WeaponDescription("Dynamite", 
                Weapon.Dynamite, Weapon.Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Flamethrower",
                Weapon.Flamethrower, Weapon.Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Laser",
                Weapon.Laser, Weapon.Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Minigun",
                Weapon.Minigun, Weapon.Type.Primary));
            // The ClusterGrenade id is listed under the display name Remote Grenade.
            weaponsDescriptions.Add(new WeaponDescription("Remote Grenade",
                Weapon.ClusterGrenade, Weapon.Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Rocket Launcher",
                Weapon.RocketLauncher, Weapon.Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Shotgun",
                Weapon.Shotgun, Weapon.Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Sniper Rifle",
                Weapon.SniperRifle, Weapon.Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Tesla Coil",
                Weapon.TeslaCoil, Weapon.Type.Primary));

            // SECONDARY
            weaponsDescriptions.Add(new WeaponDescription("Crossbow",
                Weapon.Crossbow, Weapon.Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Pistol",
                Weapon.Pistol, Weapon.Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Shuriken",
                Weapon.Shuriken, Weapon.Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Throwing Knife",
                Weapon.ThrowingKnife, Weapon.Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Uzi",
                Weapon.Uzi, Weapon.Type.Secondary));

            weaponsDescriptions.Add(new WeaponDescription("Battlehammer",
                Weapon.Battlehammer, Weapon.Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Katana",
                Weapon.Katana, Weapon.Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Knife",
                Weapon.Knife, Weapon.Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Spear",
                Weapon.Spear, Weapon.Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Sword",
                Weapon.Sword, Weapon.Type.Melee));
        }

        public float EffectiveRange
        {
            get { return effectiveRange; }
            set { effectiveRange = value; }
        }
        
        /// <summary>
        /// Weapons rotate on targeting unless a subclass clears this after the base constructor
        /// runs.
        /// </summary>
        public Weapon()
        {
            RotateOnTargeting = true;
        }

        public Player Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public Vector2 PivotPosition
        {
            get { return pivotPosition; }
            set { pivotPosition = value; }
        }

        public virtual Vector2 getOutPosition()
        {
            // The origin by default; subclasses override it.
            return Vector2.Zero;
        }

        /// <summary>
        /// PIVOT's transform from CopyBoneTransformsTo is relative to its parent bone, and only its
        /// X and Y translation (M41, M42) are kept; without a PIVOT bone PivotPosition keeps its
        /// previous value.
        /// </summary>
        public override void setModel(Model model)
        {
            base.setModel(model);
            ModelBone bone;
            if (model.Bones.TryGetValue("PIVOT", out bone))
            {
                Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                model.CopyBoneTransformsTo(boneTransforms);
                PivotPosition = new Vector2(boneTransforms[bone.Index].M41, boneTransforms[bone.Index].M42);
            }
        }

        public override void update(float time)
        {
            base.update(time);
        }

        public float Accuracy
        {
            get { return accuracy; }
            set { accuracy = value; }
        }

        public bool RotateOnTargeting
        {
            get { return rotateOnTargeting; }
            set { rotateOnTargeting = value; }
        }
    }
}
