/*
 * Simulates and draws one player character. Each frame, update applies gravity, input, rope pull
 * and friction, then caps speed and resolves level collisions through checkCollision. After that
 * it aims, updates and fires the current weapon, and ages the shield and extra-damage timers.
 * applyPerks multiplies the tuning fields once, and getHit, die and respawn move health and the
 * dead state. A static blood pool is shared by all players. loadContent must run before any Player
 * is constructed, because the constructor binds the static models. A Controller and at least one
 * weapon must be set before update or draw, since both are used unchecked.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using System.Collections.Generic;

namespace Snakes
{
    public class Player:GameObject
    {
        /// <summary>
        /// Length of the static blood pool built by generateBlood. When no pooled blood is free,
        /// createBlood picks an entry with a random index modulo this count, so it must match
        /// bloodList's size.
        /// </summary>
        const int numExpectedBlood = 100;
        // itemy
        public List<Weapon> weapons = new List<Weapon>();

        // atributy postavicky - chodenie, skakanie, hp a podobne
        float gravity = GameParameters.Gravity;
        /// <summary>
        /// Horizontal speed from input. move stops accelerating on the ground above this value, and
        /// update applies friction above it even while walking.
        /// </summary>
        float maxGroundSpeed = 3.86f;
        /// <summary>
        /// Hard clamp on horizontal velocity gained from input in move. It is applied on the ground
        /// too, not only in the air.
        /// </summary>
        float maxAirSpeed = 4.6f;
        float maxForcedSpeed = 50.0f; // v pripade nejaky sil - napr. vybuch rakety, nebude sa to vlacharat viac jak touto rychlostou
        /// <summary>
        /// Velocity added per second of held movement input. At 1/60 s a frame that is about 0.307
        /// per frame, so standing to 4.6 takes about 15 frames.
        /// </summary>
        float acceleration = 18.4f;
        float jumpSpeed = 6.44f;
        /// <summary>
        /// Radians per second that weaponAngle turns toward the aim, here 0.9π ≈ 2.83.
        /// FastTargeting multiplies it by 1.35.
        /// </summary>
        float targetingSpeed = MathHelper.PiOver2 * 1.8f;
        /// <summary>
        /// Health ceiling. respawn sets lifePoints to it, and getHit subtracts raw damage from
        /// lifePoints. Raising it to 1.25 with Resistant therefore lets the player absorb 25% more
        /// damage before dying.
        /// </summary>
        float maxLifePoints = 1;
        float ropeSpeed = 40f;
        /// <summary>
        /// Extra pull per unit of rope stretched beyond ropeMinRange. At zero the pull is just
        /// ropeBaseForce: hooked 4 units away, the excess is 2.5, so 2.5*0 + 30 = 30 units/s² are
        /// added toward the hook.
        /// </summary>
        float ropeLengthForce = 0f;
        float ropeMinRange = 1.5f;
        float ropeBaseForce = 30f;

        // priloha
        bool hasViewport;
        int id;
        /// <summary>
        /// Damage the shield can still absorb. getHit drains it before lifePoints, and update
        /// zeroes it once shieldTime passes 10 seconds.
        /// </summary>
        float shieldLeft = 0;
        float shieldTime = 0;
        /// <summary>
        /// Drives DamageAmplification (1.5 while set). update clears it 10 seconds after
        /// extraDamageCollected resets extraDamageTime.
        /// </summary>
        bool extraDamageEnabled = false;
        float extraDamageTime = 0;
        /// <summary>
        /// Blocks jumping, walking, rope launch and release, aiming, weapon switching and shooting.
        /// Gravity, rope pull, friction, collision and weapon updates still run.
        /// </summary>
        bool inputDisabled = false;

        // barva 
        Vector3 color;
        Vector3 eyesColor;

        /// <summary>
        /// Thin shape below the body. checkCollision tests it against the level to decide
        /// isOnGround. The Position setter moves it with the player, and createFeet replaces it
        /// whenever colliders or modelScale change.
        /// </summary>
        Polygon feet = new Polygon();
        /// <summary>
        /// Reused one-element list for passing feet to collideWithLevelBody each frame.
        /// </summary>
        List<Polygon> feetList = new List<Polygon>();
        /// <summary>
        /// Scale used by draw for the body and by createFeet for the feet size. enlarge sets it to
        /// 2 and the Smaller perk to 0.9.
        /// </summary>
        float modelScale=1;
        float reloadingSpeed = 1;

        /// <summary>
        /// Guards applyPerks: the multipliers compound, so a second call is rejected by the
        /// assertion.
        /// </summary>
        bool perksApplied = false;
        /// <summary>
        /// Flags indexed by the Perk value. The array is sized NumPerks so that Smaller, which sits
        /// after NumEnabledPerks, has a slot.
        /// </summary>
        bool[] perks = new bool[(int)Perk.NumPerks];

        public bool InputDisabled
        {
            get { return inputDisabled; }
            set { inputDisabled = value; }
        }

        public float ReloadingSpeed
        {
            get { return reloadingSpeed; }
            set { reloadingSpeed = value; }
        }

        public float MaxLifePoints
        {
            get { return maxLifePoints; }
            set { maxLifePoints = value; }
        }

        public bool ExtraDamageEnabled
        {
            get { return extraDamageEnabled; }
            set { extraDamageEnabled = value; }
        }

        public bool HasViewport
        {
            get { return hasViewport; }
            set { hasViewport = value; }
        }

        public Vector3 EyesColor
        {
            get { return eyesColor; }
            set { eyesColor = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public enum MoveDirection { Left, Right };

        /// <summary>
        /// One shared list. getAllPerksList clears and refills it on every call, so every caller
        /// holds the same instance.
        /// </summary>
        static List<Perk> allPerksList = new List<Perk>();

        public enum Perk
        {
            // do not change the order, only append new ones
            FastWalk, // faster movement
            HighJump, // higher jump
            Resistant, // less hp damage taken
            Reloader, // faster reloading
            QuickRope, // shoot ropes faster
            StrongRope, // your rope pulls stronger
            FastTargeting, // faster targeting

            /// <summary>
            /// Equals the count of choosable perks (7). Smaller is then 8 and NumPerks 9.
            /// </summary>
            NumEnabledPerks,

            Smaller, // player cannot choose
            NumPerks
        };

        /// <summary>
        /// Returns the seven choosable perks and leaves out Smaller. The returned list is the
        /// shared static one and is refilled on each call.
        /// </summary>
        public static List<Perk> getAllPerksList()
        {
            allPerksList.Clear();
            allPerksList.Add(Perk.FastWalk);
            allPerksList.Add(Perk.HighJump);
            allPerksList.Add(Perk.Resistant);
            allPerksList.Add(Perk.Reloader);
            allPerksList.Add(Perk.QuickRope);
            allPerksList.Add(Perk.StrongRope);
            allPerksList.Add(Perk.FastTargeting);
            return allPerksList;
        }

        /// <summary>
        /// The counter members NumEnabledPerks and NumPerks fall to the default case and get null.
        /// </summary>
        public static string getPerkName(Perk perk)
        {
            switch (perk)
            {
                case Perk.FastWalk:
                    return "Fast movement";
                case Perk.HighJump:
                    return "High jumps";
                case Perk.Resistant:
                    return "Endurance";
                case Perk.Reloader:
                    return "Quick reload";
                case Perk.Smaller:
                    return "Smaller";
                case Perk.QuickRope:
                    return "Quick Rope";
                case Perk.StrongRope:
                    return "Strong Rope";
                case Perk.FastTargeting:
                    return "Fast targeting";
                default:
                    return null;
            }
        }

        public static string getPerkDescription(Perk perk)
        {
            switch (perk)
            {
                case Perk.FastWalk:
                    return "Movement speed increased";
                case Perk.HighJump:
                    return "Higher jumps";
                case Perk.Resistant:
                    return "Reduced damage";
                case Perk.Reloader:
                    return "Shorter reload times";
                case Perk.Smaller:
                    return "Smaller";
                case Perk.QuickRope:
                    return "Higher rope launch speed";
                case Perk.StrongRope:
                    return "Higher rope pull force";
                case Perk.FastTargeting:
                    return "Targeting speed increased";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only sets the flag. Movement, rope and health values change when applyPerks runs.
        /// </summary>
        public void enablePerk(Perk perk)
        {
            perks[(int)perk] = true;
        }

        public bool isPerkEnabled(Perk perk)
        {
            return perks[(int)perk];
        }

        /// <summary>
        /// Doubles every collider point in place and recomputes each polygon's bounds. The feet are
        /// then rebuilt from the new colliders and modelScale 2, so ground detection matches the
        /// larger body.
        /// </summary>
        public void enlarge()
        {
            foreach (Polygon polygon in Colliders)
            {
                for (int i = 0; i < polygon.numPoints; ++i)
                    polygon.setPoint(i, polygon.getPoint(i) * 2);
                polygon.computeMiddleAndBoundingRect();
            }
            modelScale = 2;
            createFeet();
        }

        /// <summary>
        /// Multiplies the base tuning once per enabled perk. FastWalk gives maxGroundSpeed 3.86 →
        /// 6.176 and maxAirSpeed 4.6 → 5.98. HighJump gives jumpSpeed 6.44 → 8.372.
        /// </summary>
        public void applyPerks()
        {
            Trace.Assert(!perksApplied);

            if (isPerkEnabled(Perk.FastWalk))
            {
                maxGroundSpeed *= 1.6f;
                maxAirSpeed *= 1.3f;
            }
            if (isPerkEnabled(Perk.HighJump))
                jumpSpeed *= 1.3f;
            if (isPerkEnabled(Perk.QuickRope))
                ropeSpeed *= 2;
            if (isPerkEnabled(Perk.StrongRope))
                ropeBaseForce *= 1.3f;
            if (isPerkEnabled(Perk.Reloader))
                reloadingSpeed *= 1.25f;
            if (isPerkEnabled(Perk.Resistant))
                maxLifePoints *= 1.25f;
            if (isPerkEnabled(Perk.FastTargeting))
                targetingSpeed *= 1.35f;
            // Shrinks the colliders to 0.9 and stores the same scale so draw and createFeet follow
            // it, then rebuilds the feet from them, as enlarge does.
            if (isPerkEnabled(Perk.Smaller))
            {
                foreach (Polygon polygon in Colliders)
                {
                    for (int i = 0; i < polygon.numPoints; ++i)
                        polygon.setPoint(i, polygon.getPoint(i) * 0.9f);
                    polygon.computeMiddleAndBoundingRect();
                }
                modelScale = 0.9f;
                createFeet();
            }
            perksApplied = true;
        }

        static Model eyeballsModel;
        DrawableObject body;
        DrawableObject eyeballs;

        static Model animationModel;
        static Model mainModel;
        DrawableObject shield;
        DrawableObject extraDamage;
        DrawableObject crosshair;
        static Model crosshairModel;

        /// <summary>
        /// Both timers start at 10 so the first hit sound (0.15 s gap) and first bounce sound (0.2
        /// s gap) can play immediately.
        /// </summary>
        float lastHitSoundTime = 10.0f;
        float lastBounceTime = 10.0f;
        static SoundEffect hitSound,deathSound,bounceSound;

        static Model ropeModel;
        static Model shieldModel;
        static Model extraDamageModel;

        /// <summary>
        /// Uses the static models, so loadContent must have run. The three animation ranges are cut
        /// from one clip: idle 0–300 ms, walk 150–600 ms, jump 600 ms–1 s.
        /// </summary>
        public Player()
        {
            BounceFactor = 0.3f;
            BounceTreshold = 18.4f;

            crosshair = new DrawableObject();

			rope = new Rope(this);
            
            currentWeapon = 0;

            jumpTime = 1;

            DoRespawn = false;

            // Each player gets a random hue; setColor turns it into body and eye colors.
            float hue = SnakesGame.Random.randomFloat();
            setColor(hue);

            hasViewport = true;

            body = new DrawableObject();
            eyeballs = new DrawableObject();
            shield = new DrawableObject();
            extraDamage = new DrawableObject();

            eyeballs.setModel(eyeballsModel);

            body.setModel(animationModel);
            body.IsAnimated = true;
            body.addAnimation("idle",
                            new TimeSpan(0),
                            new TimeSpan(0, 0, 0, 0, 300));
            body.addAnimation("walk",
                            new TimeSpan(0, 0, 0, 0, 150),
                            new TimeSpan(0, 0, 0, 0, 600));
            body.addAnimation("jump",
                            new TimeSpan(0, 0, 0, 0, 600),
                            new TimeSpan(0, 0, 0, 1, 0));

            shield.setModel(shieldModel);

            extraDamage.setModel(extraDamageModel);

            // setModel also rebuilds the feet from the new colliders and creates the extra bone
            // transforms that draw uses.
            setModel(mainModel);
            crosshair.setModel(crosshairModel);
            rope.setModel(ropeModel);
        }

        /// <summary>
        /// Hue is taken in 0..1 and scaled to degrees, e.g. 0.5 → 179.5. The body gets half
        /// saturation at full value, and the eyes full saturation at 0.6 value.
        /// </summary>
        public void setColor(float hue)
        {
            color = CommonTools.HSVtoRGB(hue * 359, 0.5f, 1);
            eyesColor = CommonTools.HSVtoRGB(hue * 359, 1f, 0.6f);
        }

        static List<Blood> bloodList = new List<Blood>();

        /// <summary>
        /// Refills the pool with numExpectedBlood objects all marked for removal, which createBlood
        /// treats as free.
        /// </summary>
        public static void generateBlood()
        {
            bloodList.Clear();
            for (int i = 0; i < numExpectedBlood; ++i)
            {
                Blood blood = new Blood();
                bloodList.Add(blood);
                blood.MarkedForRemove = true;
            }
        }

        /// <summary>
        /// Loads the shared models and sounds into statics and rebuilds the blood pool. It must run
        /// before a Player is constructed.
        /// </summary>
        public static void loadContent()
        {
            eyeballsModel = SnakesGame.Get.Content.Load<Model>("Models\\player_eyeballs");
            animationModel = SnakesGame.Get.Content.Load<Model>("Models\\player_animation");
            mainModel = SnakesGame.Get.Content.Load<Model>("Models\\player");
            crosshairModel = SnakesGame.Get.Content.Load<Model>("Models\\crosshair");
            ropeModel = SnakesGame.Get.Content.Load<Model>("Models\\rope");
            shieldModel = SnakesGame.Get.Content.Load<Model>("Models\\shield");
            extraDamageModel = SnakesGame.Get.Content.Load<Model>("Models\\extra_damage");

            hitSound = SnakesGame.Get.Content.Load<SoundEffect>("Player/hit");
            deathSound = SnakesGame.Get.Content.Load<SoundEffect>("Player/die");
            bounceSound = SnakesGame.Get.Content.Load<SoundEffect>("Player/bounce");

            generateBlood();
        }

        /// <summary>
        /// Only the setter is overridden. It keeps the feet polygon at the player's position so the
        /// ground test in checkCollision follows every move.
        /// </summary>
        public override Vector2 Position {
            set {
                base.Position = value;
                feet.Position = value;
            }
        }

        /// <summary>
        /// createFeet reads Colliders and modelScale, so it runs after base.setModel has applied
        /// the model.
        /// </summary>
        public override void setModel(Model model)
        {
            base.setModel(model);
            createFeet();

            createAdditionalBonesTransforms();
        }

        /// <summary>
        /// Builds the ground-test shape from the lowest collider point (the minimum Y, held in
        /// top). It is a thin diamond from 0.2 above the origin down to feetHeight below that
        /// point. At scale 1 with a lowest Y of -0.5, the side points sit at (±0.2, -0.536) and the
        /// tip at (0, -0.54).
        /// </summary>
        private void createFeet()
        {
            float top, left, right;
            // With no colliders the bounds fall back to zero, giving a feet shape around the
            // origin.
            if (Colliders.Count > 0)
            {
                left = right = Colliders[0].getPoint(0).X;
                top = Colliders[0].getPoint(0).Y;
            }
            else
                left = right = top = 0.0f;
            foreach (Polygon polygon in Colliders)
            {
                for (int i = 0; i < polygon.numPoints; ++i)
                {
                    Vector2 p = polygon.getPoint(i);
                    if (p.X < left)
                        left = p.X;
                    if (p.Y < top)
                        top = p.Y;
                    if (p.X > right)
                        right = p.X;
                }
            }

            feet = new Polygon();
            feet.numPoints = 4;
            float smallShift = 0.2f*modelScale;
            float feetHeight = 0.04f*modelScale;
            feet.setPoint(0, new Vector2(-smallShift, top - feetHeight * 0.9f));
            feet.setPoint(1, new Vector2(0, 0.2f));
            feet.setPoint(2, new Vector2(smallShift, top - feetHeight * 0.9f));
            feet.setPoint(3, new Vector2(0, top - feetHeight));
        }

        /// <summary>
        /// Facing side, set by move and target. It mirrors shot direction, shoot angle, model
        /// rotation and crosshair.
        /// </summary>
        MoveDirection moveDirection;
        public MoveDirection FacingDirection
        {
            set { moveDirection = value; }
            get { return moveDirection; }
        }

        /// <summary>
        /// Aim in radians relative to the facing side, positive upward. target keeps it within
        /// ±π/2.
        /// </summary>
        float weaponAngle = 0;
        public float WeaponAngle
        {
            set { weaponAngle = value; }
            get { return weaponAngle; }
        }

        float lifePoints;
        bool isOnGround = false;
        bool wasOnGround = false;
        bool isWalking = false;
        public bool IsOnGround { set {
            isOnGround = value;
        } }

        Controller controller;
        public Controller Controller
        {
            set { controller = value; }
            get { return controller; }
        }

        Rope rope;
        float jumpTime;

        /// <summary>
        /// Replaces vertical velocity, scaled by the analog jump value. Resetting jumpTime keeps
        /// update from blending to walk or idle for 0.3 s, so the jump animation plays.
        /// </summary>
        void jump()
        {
            movementVector.Y = jumpSpeed * controller.Jump;
            isOnGround = false;
            body.blendToAnimation("jump", 0.1f, false);
            jumpTime = 0;
        }

        /// <summary>
        /// Movement input is ignored on a side when the aim stick points the other way (length &gt;
        /// 0.2), so aiming keeps control of facing. Acceleration is skipped only when grounded this
        /// frame and last frame and already faster than maxGroundSpeed in that direction. Setting
        /// isWalking first makes !isWalking false in those tests.
        /// </summary>
        void move(float time)
        {
            if (!inputDisabled)
            {
                if (Controller.Move < 0)
                {
                    if (!(Controller.TargetVector.Length() > 0.2f && Controller.TargetVector.X > 0))
                    {
                        moveDirection = MoveDirection.Left;

                        isWalking = true;
                        if (!isOnGround || !wasOnGround || !isWalking || !(movementVector.Length() > maxGroundSpeed && movementVector.X < 0))
                            if (movementVector.X >= -maxAirSpeed)
                            {
                                movementVector.X -= acceleration * time;
                                if (movementVector.X < -maxAirSpeed)
                                    movementVector.X = -maxAirSpeed;
                            }
                    }
                }
                if (Controller.Move > 0)
                {
                    if (!(Controller.TargetVector.Length() > 0.2f && Controller.TargetVector.X < 0))
                    {
                        moveDirection = MoveDirection.Right;

                        isWalking = true;
                        // On the right side, when acceleration is skipped, velocity is set to
                        // maxGroundSpeed with the current sign instead. The returns end move
                        // early, which skips nothing because Move cannot be both below and above
                        // zero.
                        if (!isOnGround || !wasOnGround || !isWalking || !(movementVector.Length() > maxGroundSpeed && movementVector.X > 0))
                            if (movementVector.X <= maxAirSpeed)
                            {
                                movementVector.X += acceleration * time;
                                if (movementVector.X > maxAirSpeed)
                                {
                                    movementVector.X = maxAirSpeed;
                                    return;
                                }
                                return;
                            }
                        if (movementVector.X <= maxAirSpeed)
                            movementVector.X = Math.Sign(movementVector.X) * maxGroundSpeed;
                    }
                }
            }
        }

        /// <summary>
        /// With the stick beyond 0.2, facing follows its X sign. The target angle is computed on
        /// the mirrored stick, so it stays within ±π/2 relative to facing. The angle steps toward
        /// it, and a sign change of (angle − wanted) between before and after means it overshot, so
        /// it snaps. Otherwise the digital Target axis turns it at targetingSpeed.
        /// </summary>
        void target(float time)
        {
            if (!inputDisabled)
            {
                if (Controller.TargetVector.Length() > 0.2f)
                {
                    if (Controller.TargetVector.X > 0)
                        moveDirection = MoveDirection.Right;
                    if (Controller.TargetVector.X < 0)
                        moveDirection = MoveDirection.Left;

                    float bck = weaponAngle;

                    Vector2 wanted = Controller.TargetVector;
                    wanted.Normalize();
                    wanted.X = Math.Abs(wanted.X);
                    float wantedAngle = CommonTools.angleFrom(wanted);
                    float targetingDirection = wantedAngle > weaponAngle ? 1f : -1f;

                    weaponAngle = weaponAngle + targetingDirection * targetingSpeed * time;
                    if ((weaponAngle - wantedAngle) * (bck - wantedAngle) <= 0)
                        weaponAngle = wantedAngle;
                }
                else
                    weaponAngle = weaponAngle + Controller.Target * targetingSpeed * time;
            }
            // The clamp runs on every call; update calls target only when input is enabled and
            // some aim input exists.
            weaponAngle = Math.Min(weaponAngle, MathHelper.PiOver2);
            weaponAngle = Math.Max(weaponAngle, -MathHelper.PiOver2);
        }

        public Vector2 getShootDirection()
        {
            return getShootDirection(true);
        }

        /// <summary>
        /// Adds uniform jitter in ±accuracy/2, so accuracy is the full spread width: 0.2 gives ±0.1
        /// rad. X is negated when facing left.
        /// </summary>
        public Vector2 getShootDirection(bool affectedByAccuracy)
        {
            float angle = weaponAngle + (SnakesGame.Random.randomFloat() - 0.5f) * (affectedByAccuracy ? getCurrentWeaponAccuracy() : 0);
            return new Vector2(
                (moveDirection == MoveDirection.Left ? -1 : 1) * (float)Math.Cos(angle),
                (float)Math.Sin(angle));
        }

        /// <summary>
        /// Converts the facing-relative aim to a world angle by mirroring about the vertical axis.
        /// Facing left, 0.3 becomes π − 0.3 ≈ 2.84 and −0.3 becomes −π + 0.3, keeping the result
        /// within −π..π.
        /// </summary>
        public float getShootAngle()
        {
            if (moveDirection != MoveDirection.Left)
                return weaponAngle;
            if (weaponAngle >= 0)
                return MathHelper.Pi - weaponAngle;
            return -MathHelper.Pi - weaponAngle;
        }

        /// <summary>
        /// Throttles the bounce sound to one per 0.2 s; update advances lastBounceTime.
        /// </summary>
        void playBounceSound()
        {
            if (lastBounceTime > 0.2f)
            {
                SoundManager.Get.playSingleSound(bounceSound, 1.0f);
                lastBounceTime = 0;
            }
        }

        /// <summary>
        /// Saves the position, runs the base update, then tries up to five passes to separate from
        /// the level. Each pass takes only the first shift, bounces velocity off it and moves out
        /// by 101% of it to clear the surface before querying again. If all five passes were used,
        /// or velocity ended at zero, the saved position is restored and the step is undone.
        /// </summary>
        void checkCollision(float time)
        {
            Vector2 position = Position;
            base.update(time);

            int numIterations = 0;
            List<Vector2> collisions;
            Level level = SnakesGame.Get.Level;

            IsOnGround = false;
            bool bounced = false;

            do
            {
                collisions = level.collideWithLevelBody(Colliders);
                foreach (Vector2 shift in collisions)
                {
                    bounced |= bounce(shift, time);
                    Position -= shift * 1.01f;
                    break;
                }
                numIterations++;
            } while (collisions.Count > 0 && numIterations < 5);

            // Ground state comes from the feet shape overlapping the level after separation, not
            // from the body colliders.
            feetList.Clear();
            feetList.Add(Feet);
            IsOnGround = level.collideWithLevelBody(feetList).Count > 0;

            if (MovementVector == new Vector2(0))
                Position = position;
            if (numIterations >= 5)
                Position = position;

        }

        /// <summary>
        /// Debug-only spray of ten blood objects created directly rather than taken from the pool.
        /// </summary>
        void doBloodTest()
        {
            for (int i = 0; i < 10; ++i)
            {
                Blood blood = new Blood();
                blood.Position = Position;
                blood.Size = 0.08f;
                blood.MovementVector = SnakesGame.Random.randomHalfVector2() * 52;
            }
        }

        float timeAfterDeath = 0;
        /// <summary>
        /// The death timer runs even while dead, and after 1 s with DoRespawn set the player
        /// respawns. The controller is updated before the dead check, so input state keeps
        /// advancing while the player is dead.
        /// </summary>
        public override void update(float time)
        {
            timeAfterDeath += time;
            if (timeAfterDeath > 1 && isDead && doRespawn)
                respawn();

            controller.update(time);
            if (isDead)
                return;

            if (Debug.doBloodTest)
                doBloodTest();

            Vector2 oldVelocity = MovementVector;

            movementVector.Y -= gravity * time;
            isWalking = false;

            // Anything at or below Y = 0 counts as grounded until checkCollision recomputes
            // isOnGround.
            if (Position.Y <= 0.0f)
                IsOnGround = true;

            if (!inputDisabled)
            {
                // The ground flag here is the one from last frame's feet test, or from the Y ≤ 0
                // check above.
                if (isOnGround && controller.Jump > 0)
                    jump();
            }
            move(time);

            if (!inputDisabled)
            {
                // Launches from the current aim without accuracy jitter, starting at the player's
                // position.
                if (controller.LaunchRope)
                {
                    rope.launch(getShootAngle(), getShootDirection(false), ropeSpeed);
                    rope.Position = Position;
                }
            }

            // Pulls toward the hook only beyond ropeMinRange, and the force is applied as
            // acceleration times frame time.
            if (rope.IsHooked)
            {
                Vector2 ropeDirection = rope.Position - position;
                float distance = ropeDirection.Length();
                ropeDirection /= distance;

                distance = distance - ropeMinRange;
                distance = Math.Max(distance, 0);

                if (distance > 0)
                {
                    movementVector += ropeDirection * (distance * ropeLengthForce + ropeBaseForce) * time;
                }
            }

            if (!inputDisabled)
            {
                // Jump input detaches the rope even in the air, which lets a swing be released
                // with a jump.
                if (controller.Jump > 0)
                    rope.IsLaunched = false;
            }

            jumpTime += time;

            // Ground friction applies when idle or over ground speed. It decays X toward zero and
            // clamps at zero so it never reverses direction.
            if (isOnGround)
            {
                if (!isWalking || movementVector.Length() > maxGroundSpeed)
                {
                    if (movementVector.X > 0)
                    {
                        movementVector.X -= friction * time;
                        if (movementVector.X < 0)
                            movementVector.X = 0;
                    }
                    if (movementVector.X < 0)
                    {
                        movementVector.X += friction * time;
                        if (movementVector.X > 0)
                            movementVector.X = 0;
                    }
                }
            }
            // Walk and idle blends wait 0.3 s after a jump so they don't cut off the jump
            // animation.
            if (jumpTime > 0.3f)
            {
                if (isWalking)
                    body.blendToAnimation("walk", 0.1f, true);
                else
                    body.blendToAnimation("idle", 0.25f, true);
            }

            // Caps total speed at maxForcedSpeed while keeping direction, e.g. a blast giving (60,
            // 80) becomes (30, 40).
            if (movementVector.Length() > maxForcedSpeed)
            {
                movementVector.Normalize();
                movementVector *= maxForcedSpeed;
            }

            // Captured before checkCollision recomputes isOnGround. Next frame, move sees both
            // flags and treats the player as grounded only if two consecutive checks agreed.
            wasOnGround = isOnGround;

            Profiler.start("Player.update.checkCollision");
            checkCollision(time);
            Profiler.end();

            if (!inputDisabled)
            {
                if (controller.Target != 0 || controller.TargetVector != Vector2.Zero)
                    target(time);

                if (controller.ChangeWeapon != 0)
                    changeWeapon(controller.ChangeWeapon);
            }

            // The current weapon is updated every frame, even with input disabled; only shooting
            // needs input.
            weapons[currentWeapon].update(time);
            if (!inputDisabled)
            {
                if (controller.Shoot)
                    weapons[currentWeapon].shoot();
            }

            Rope.update(time);

            foreach (Weapon weapon in weapons)
                weapon.Position = position;

            shieldTime += time;
            // The shield expires 10 s after pickup even if some absorption is left.
            if (shieldTime > 10.0f)
                shieldLeft = 0;

            extraDamageTime += time;
            if (extraDamageTime > 10.0f)
                ExtraDamageEnabled = false;

            // Bounce sound fires when speed drops below 40% of last frame's. It also fires when
            // direction turns by more than 0.6 rad while speed falls below 90%. For example, 5 →
            // 1.8 gives a ratio of 0.36, so the sound plays.
            if (movementVector.Length() > 0.2f && oldVelocity.Length() != 0 && movementVector.Length() / oldVelocity.Length() < 0.4f)
                playBounceSound();
            if (movementVector.Length() > 0.5f && !(movementVector == Vector2.Zero || oldVelocity == Vector2.Zero) && CommonTools.angleDistance(CommonTools.angleFrom(movementVector), CommonTools.angleFrom(oldVelocity)) > 0.6f && movementVector.Length() / oldVelocity.Length() < 0.9f)
                playBounceSound();

            lastHitSoundTime += time;
            lastBounceTime += time;

            body.update(time);
        }


        /// <summary>
        /// Places the crosshair 2 units along the aim: translate, rotate by weaponAngle, then
        /// mirror across the YZ plane when facing left. It is drawn unlit with depth test Always so
        /// terrain never hides it.
        /// </summary>
        void drawCrosshair(DrawParameters drawParameters)
        {
            crosshair.Transform =
                Matrix.CreateTranslation(Vector3.Right * 2) *
                Matrix.CreateRotationZ(weaponAngle) *
                (moveDirection == MoveDirection.Left ? Matrix.CreateReflection(new Plane(Vector3.Right, 0.0f)) : Matrix.Identity);
            crosshair.Position = position;
            DrawParameters newParameters = drawParameters;
            newParameters.depthTestFunction = CompareFunction.Always;
            newParameters.lightningEnabled = false;
            crosshair.draw(newParameters);
        }

        public Rope Rope
        {
            get { return rope; }
        }

        /// <summary>
        /// Order matters: Transform is set with scale for the eyeballs, the main model and the
        /// body, then reset to rotation only. secondDraw reuses that rotation-only Transform for
        /// the weapon, so draw must run first each frame.
        /// </summary>
        public override void draw(DrawParameters drawParameters)
        {
            if (isDead)
                return;

            drawParameters.lightDirection = new Vector3(0, -1, -0.5f);
            drawParameters.lightDirection.Normalize();
            drawParameters.ambientColor = new Vector3(0.28f);
            drawParameters.diffuseColor = new Vector3(1.0f);

            Matrix scaleMatrix = Matrix.CreateScale(modelScale);

            // Turns the EYES bone by two thirds of the aim angle so the eyes follow aiming.
            bonesRotations[animationModel.Bones["EYES"].Index] = Matrix.CreateRotationY(weaponAngle / 1.5f);
            body.flippedNormalX = moveDirection == MoveDirection.Left;

            // Facing left rotates the whole model by π around Y instead of mirroring it.
            Matrix additionalTransform = Matrix.CreateRotationY(moveDirection == MoveDirection.Right ? 0 : MathHelper.Pi);
            Transform = additionalTransform * scaleMatrix;
            
            body.Transform = Transform;
            eyeballs.Transform = Transform;
            body.Position = Position;
            eyeballs.Position = Position;
            shield.Position = Position;
            extraDamage.Position = Position;

            drawParameters.lightningEnabled = false;
            eyeballs.draw(drawParameters);

            drawParameters.lightningEnabled = true;

            // The main model is tinted by using eyesColor as ambient with no diffuse; the animated
            // body gets the player color at 0.7 ambient and 0.5 diffuse.
            DrawParameters eyeParams = drawParameters;
            eyeParams.ambientColor = eyesColor;
            eyeParams.diffuseColor = Vector3.Zero;
            base.draw(eyeParams);

            drawParameters.lightningEnabled = true;
            DrawParameters tmp = drawParameters;
            tmp.ambientColor = color * 0.7f;
            tmp.diffuseColor = color * 0.5f;
            body.draw(tmp);

            Transform = additionalTransform;

            drawParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;

            shield.Transform = Transform;
            if (shieldLeft > 0)
                shield.draw(drawParameters);

            extraDamage.Position = Position;
            extraDamage.Transform = Transform;
            drawParameters.depthTestFunction = CompareFunction.Always;
            if(ExtraDamageEnabled)
                extraDamage.draw(drawParameters);

            // Restores solid blending and the LessEqual depth test after the transparent overlays.
            drawParameters.transparencyMode = DrawParameters.TransparencyMode.Solid;
            drawParameters.depthTestFunction = CompareFunction.LessEqual;
        }

        /// <summary>
        /// Draws the rope and current weapon, plus the crosshair only in the viewport whose
        /// currentPlayer matches this Id. Dead players draw nothing.
        /// </summary>
        public void secondDraw(DrawParameters drawParameters)
        {
            if (isDead)
                return;

            rope.draw(drawParameters);

            if (weapons[currentWeapon].RotateOnTargeting)
            {
                // Weapon matrix: rotate by the aim, apply the player's facing Transform, lift 0.25
                // in Z, then move to the weapon's pivot.
                weapons[currentWeapon].Transform =
                    Matrix.CreateRotationZ(weapons[currentWeapon].RotateOnTargeting ? weaponAngle : 0f) *
                    Transform *
                    Matrix.CreateTranslation(new Vector3(0, 0, 0.25f)) *
                    Matrix.CreateTranslation(weapons[currentWeapon].PivotPosition.toVector3());
            }
            Profiler.start("Player.secondDraw.drawWeapon");
            weapons[currentWeapon].draw(drawParameters);
            Profiler.end();

            if (drawParameters.currentPlayer == Id)
                drawCrosshair(drawParameters);
        }

        /// <summary>
        /// A shield first absorbs damage. With shieldLeft 0.3, a 0.5 hit leaves -0.2 and passes 0.2
        /// on, while a 0.1 hit leaves 0.2 and passes 0. The raw hitDirection is added to velocity
        /// as knockback. Blood count is damage/0.005 capped at 23, so 0.05 gives 10.
        /// </summary>
        public void getHit(float damage, Vector2 hitDirection, Vector2 hitPosition)
        {
            if (isDead)
                return;

            Profiler.start("Player.getHit");

            if (shieldLeft > 0)
            {
                shieldLeft -= damage;
                damage = -shieldLeft;

                if (damage < 0)
                    damage = 0;
            }

            lifePoints -= damage;
            movementVector += hitDirection;

            Level level = SnakesGame.Get.Level;
            int numBloods = (int)(damage / 0.005f);
            numBloods = Math.Min(23, numBloods);
            // Hit volume scales as damage/0.1 capped at 1, with sounds at least 0.15 s apart.
            if (damage > 0 && lastHitSoundTime > 0.15f)
            {
                SoundManager.Get.playSingleSound(hitSound, Math.Min(1.0f, damage / 0.1f));
                lastHitSoundTime = 0;
            }
            Profiler.start("Player.getHit.createBlood");

            for (int i = 0; i < numBloods; ++i)
            {
                Blood blood = createBlood();
                blood.Position = hitPosition;
                // A hit at the exact player position is scattered within 0.2 so the blood does not
                // stack on one point.
                if (Position == hitPosition)
                    blood.Position += SnakesGame.Random.randomVector2() * 0.2f;
                blood.Size = 0.12f;
                Vector2 shift = hitDirection * 2;
                Vector2 shift2 = Vector2.Zero;
                if (hitDirection != Vector2.Zero)
                    shift2 = hitDirection.normalizedCopy() * 5;

                // Uses whichever is longer, hitDirection*2 or its unit vector*5, so weak hits
                // still spray at speed 5. Each axis is scaled by a random 0.6–1.4 and a random
                // component is added.
                blood.MovementVector = SnakesGame.Random.randomHalfVector2() * 2 + (shift.LengthSquared() > shift2.LengthSquared() ? shift : shift2) * new Vector2((float)SnakesGame.Random.NextDouble() * 0.8f + 0.6f, (float)SnakesGame.Random.NextDouble() * 0.8f + 0.6f);
            }

            Profiler.end();

            // The small threshold lets tiny float remainders count as death.
            if (lifePoints <= 0.001f)
                die();

            // Vibration runs 0.25..1 for damage 0..0.5, so 0.2 gives 0.55. Even a fully absorbed
            // hit vibrates at 0.25.
            controller.setVibration(0.25f + 0.75f * (Math.Min(damage, 0.5f) / 0.5f));

            Profiler.end();
        }
        /// <summary>
        /// Takes the first pooled blood marked for removal, reconstructs it and registers it with
        /// the level and particle manager. When none are free, a random pooled entry that is
        /// already registered is reconstructed in place instead.
        /// </summary>
        Blood createBlood()
        {
            Blood newBlood = null;
            foreach (Blood blood in bloodList)
            {
                if (blood.MarkedForRemove)
                {
                    newBlood = blood;
                    newBlood.construct();
                    break;
                }
            }
            if (newBlood == null)
            {
                newBlood = bloodList[SnakesGame.Random.Next() % numExpectedBlood];
                newBlood.construct();
            }
            else
            {
                SnakesGame.Get.Level.addGameObject(newBlood);
                SnakesGame.Get.Level.ParticleManager.addParticleInstance("blood", newBlood.BloodParticle);
            }
            return newBlood;
        }

        /// <summary>
        /// Heal amount is a fraction of max health: 0.5 with max 1.25 adds 0.625, capped at the
        /// max.
        /// </summary>
        public void getHealed(float amount)
        {
            lifePoints += amount * maxLifePoints;
            lifePoints = Math.Min(lifePoints, maxLifePoints);
        }

        public void ammoCollected()
        {
            foreach (Weapon weapon in weapons)
                weapon.ammoCollected();
        }

        /// <summary>
        /// The order of adds sets the cycling order used by changeWeapon.
        /// </summary>
        public void addWeapon(Weapon weapon)
        {
            weapon.Owner = this;
            weapons.Add(weapon);
        }

        int currentWeapon;
        /// <summary>
        /// Wraps to the other end instead of working modulo: with three weapons, 0 − 1 gives 2 and
        /// 2 + 1 gives 0. setActive runs only when the index actually moved.
        /// </summary>
        public void changeWeapon(int direction)
        {
            currentWeapon += direction;

            if (currentWeapon < 0)
                currentWeapon = weapons.Count - 1;

            if (currentWeapon >= weapons.Count)
                currentWeapon = 0;

            if (direction != 0)
                weapons[currentWeapon].setActive();
        }

        /// <summary>
        /// Fraction of max health for the HUD.
        /// </summary>
        public float HealthBarValue
        {
            get { return lifePoints / maxLifePoints; }
        }

        public float AmmoBarValue
        {
            get { return weapons[currentWeapon].getAmmoBarValue(); }
        }

        bool isDead = false;
        public bool IsDead
        {
            get { return isDead; }
            set { isDead = value; }
        }

        /// <summary>
        /// Notifies the game mode before flipping state. Collision is disabled and the rope
        /// detached. Resetting timeAfterDeath starts both the respawn wait in update and the fade
        /// in ScreenVisibility. Thirty blood pieces burst from around the body, carrying a fifth of
        /// the current velocity.
        /// </summary>
        public void die()
        {
            SnakesGame.Get.CurrentMode.playerDied(this);
            isDead = true;
            CollisionEnabled = false;
            timeAfterDeath = 0;
            rope.IsLaunched = false;

            if(weapons != null && weapons.Count > 0)
                weapons[currentWeapon].setActive();
            SoundManager.Get.playSingleSound(deathSound, 1.0f);

            for (int i = 0; i < 30; ++i)
            {
                Blood blood = createBlood();
                blood.Position = Position + SnakesGame.Random.randomVector2() * 0.3f;
                blood.Size = 0.08f;
                blood.MovementVector = MovementVector * 0.2f + 3f * (SnakesGame.Random.randomVector2() - new Vector2(0.5f, 0));
            }
        }

        bool doRespawn;
        public bool DoRespawn
        {
            get { return doRespawn; }
            set { doRespawn = value; }
        }

        public float getCurrentWeaponAccuracy()
        {
            return weapons[currentWeapon].Accuracy;
        }

        public Weapon getCurrentWeapon()
        {
            return weapons[currentWeapon];
        }

        /// <summary>
        /// Full health, stopped, collision back on, then a random placement by the level.
        /// </summary>
        public void respawn()
        {
            lifePoints = maxLifePoints;
            MovementVector = new Vector2(0);
            CollisionEnabled = true;
            SnakesGame.Get.Level.placeRandom(this);
            // Setting the death timer to 1 makes ScreenVisibility jump to its later branch, so the
            // fade-in restarts from there.
            timeAfterDeath = 1; // pri vacsich delta casoch by sicm mohla stat hmmm error
            // dalo by sa to osetrit eleganteji - napriklad medzi stavmi ktore sa posielaju
            // ale fakt nema zmysel to byt
            isDead = false;
        }

        public float TimeAfterDeath
        {
            get { return timeAfterDeath; }
            set { timeAfterDeath = value; }
        }

        /// <summary>
        /// Fades from 1 to 0 over the first second after death. Between 1 and 1.3 s the value is
        /// below zero, and from 1.3 to 1.6 s it ramps back to 1. While alive the timer keeps
        /// growing, so it stays at 1.
        /// </summary>
        public float ScreenVisibility
        {
            get
            {
                if (timeAfterDeath <= 1)
                    return 1 - timeAfterDeath;
                else
                    return Math.Min((timeAfterDeath - 1.3f) / 0.3f, 1.0f);
            }
        }

        /// <summary>
        /// The shield absorbs up to 0.3 damage and lasts 10 s from this pickup; a new pickup
        /// refills both.
        /// </summary>
        public void shieldCollected()
        {
            shieldLeft = 0.3f;
            shieldTime = 0f;
        }

        public void extraDamageCollected()
        {
            extraDamageTime = 0.0f;
            ExtraDamageEnabled = true;
        }

        /// <summary>
        /// Multiplier other code applies to this player's damage while extra damage is active.
        /// </summary>
        public float DamageAmplification
        {
            get
            {
                return ExtraDamageEnabled ? 1.5f : 1f;
            }
        }

        /// <summary>
        /// The ground-test shape checkCollision uses; createFeet replaces it, so callers should not
        /// hold on to an old instance.
        /// </summary>
        public Polygon Feet
        {
            get { return feet; }
        }
    }
}
