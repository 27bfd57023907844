/*
 * Fires pooled bullets from a muzzle point read from the model's OUT bone, with ammo kept as a
 * fraction of one magazine, a per-shot cooldown and a reload that starts once the magazine is
 * empty. shoot revives a free bullet or makes a new one, places it at the muzzle, launches it and,
 * if the muzzle is inside a wall, applies the level hit at once. update counts down the cooldown
 * and advances the reload, and draw shows a jittered additive muzzle flash in the frame after a
 * shot. The nested Bullet moves in sub-steps, damages each player at most once per shot, leaves a
 * trail through MotionSwingComponent and can explode with distance falloff. The static loadContent
 * must run before any shot because the flash texture, probe collider and throw sound are shared
 * statics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Snakes
{
    public abstract class ShootingWeapon : Weapon
    {
        /// <summary>
        /// Muzzle offset from the OUT bone, in weapon space before rotation and mirroring.
        /// </summary>
        protected Vector2 outPosition;
        /// <summary>
        /// Pool where a bullet with MarkedForRemove set is free for shoot to reuse; smokesList
        /// works the same way.
        /// </summary>
        protected List<Bullet> bulletsList = new List<Bullet>();
        protected List<SmokeParticle> smokesList = new List<SmokeParticle>();

        //nabijeci pomer
        protected float ammoPerShoot;
        /// <summary>
        /// Fraction of a magazine, 1 when full; shooting is allowed while above zero, so at 0.06
        /// per shot a full magazine gives 17 shots, the 16th leaving about 0.04.
        /// </summary>
        protected float ammoLeft;

        protected float reloadTime;
        /// <summary>
        /// Grows only while the magazine is empty, by time times Owner.ReloadingSpeed, until it
        /// reaches reloadTime.
        /// </summary>
        protected float reloadProgress;

        //cooldown a cooldown time v sekundach
        protected float cooldown;
        /// <summary>
        /// Set to cooldownTime by each shot and counted down by update; shoot waits until it is
        /// zero or below.
        /// </summary>
        protected float cooldownTime;

        private bool isShootSoundContinuous;
        protected SoundEffect shootSound;
        /// <summary>
        /// Looping instance, created when IsShootSoundContinuous is assigned.
        /// </summary>
        protected SoundEffectInstance shootSoundEffectInstance;
        public static SoundEffect throwSound;

        //specificke vlastnosti
        protected bool doCreateSmokeOnShoot;
        protected float smokeOnShootSize;

        /// <summary>
        /// Set by shoot and cleared at the start of each update, so draw shows the flash only until
        /// the next update.
        /// </summary>
        protected bool didShoot;

        Matrix[] bonesTransforms;

        //shootflash
        protected bool shootFlashEnabled;
        protected float shootFlashSize;

        /// <summary>
        /// Reused vertex array for the flash quad, holding at most 8 vertices.
        /// </summary>
        VertexPositionColorTexture[] quadArray = new VertexPositionColorTexture[8];

        static Texture2D shootFlash;
        /// <summary>
        /// Shared probe moved to a point to test that point against the level; shoot and
        /// isOutPositionBlocked both move it.
        /// </summary>
        static GameObject smallCollider;

        public ShootingWeapon()
            : base()
        {   
            // Defaults: one shot empties the magazine, a one second cooldown, and a one second
            // reload.
            ammoPerShoot = 1;
            ammoLeft = 1;
            reloadProgress = 0;
            reloadTime = 1;

            cooldown = 0;
            cooldownTime = 1;
            Accuracy = MathHelper.Pi / 100;

            shootFlashSize = 1f;
            smokeOnShootSize = 1f;
        }

        public override void setModel(Model model)
        {
            base.setModel(model);

            // CopyBoneTransformsTo yields each bone's transform relative to its parent; M41 and
            // M42 are the X and Y translation of the OUT bone, which the model must contain.
            bonesTransforms = new Matrix[model.Bones.Count];

            model.CopyBoneTransformsTo(bonesTransforms);

            outPosition = new Vector2(bonesTransforms[model.Bones["OUT"].Index].M41, bonesTransforms[model.Bones["OUT"].Index].M42);
        }

        protected bool IsShootSoundContinuous
        {
            get { return isShootSoundContinuous; }
            // shootSound must already be set, since an instance is created from it whatever value
            // is assigned; it loops so playContinuousSound can keep it sounding.
            set { 
                isShootSoundContinuous = value;
                shootSoundEffectInstance = shootSound.CreateInstance();
                shootSoundEffectInstance.IsLooped = true;
            }
        }

        /// <summary>
        /// Rotates the muzzle offset by the owner's weapon angle, adds the pivot, then mirrors X
        /// for a left-facing owner; the result is relative to Owner.Position, which callers add.
        /// </summary>
        public override Vector2 getOutPosition()
        {
            Vector2 result = outPosition;
            result = Vector2.Transform(result, Matrix.CreateRotationZ(Owner.WeaponAngle)) + PivotPosition;

            if(Owner.FacingDirection == Player.MoveDirection.Left)
                result.X = -result.X;

            return result;
        }

        /// <summary>
        /// nastavi strelecky zvuk odpovidajici funkci Throw
        /// </summary>
        public void useThrowingSound()
        {
            shootSound = throwSound;
        }

        /// <summary>
        /// prehraje strelecky zvuk
        /// </summary>
        public void playShootSound()
        {
            // A weapon with no shot sound fires silently.
            if (shootSound == null)
                return;

            if (isShootSoundContinuous == false)
                SoundManager.Get.playSingleSound(shootSound, 1.0f);
            else
                SoundManager.Get.playContinuousSound(shootSoundEffectInstance, 1.0f);
        }

        /// <summary>
        /// Pre-fills the pool with objects already marked free, so the first shots reuse them
        /// instead of allocating.
        /// </summary>
        public void createExpectedSmokes(int numSmokes)
        {
            for (int i = 0; i < numSmokes; i++)
            {
                SmokeParticle smoke = new SmokeParticle();
                smokesList.Add(smoke);
                smoke.MarkedForRemove = true;
            }
        }

        /// <summary>
        /// One smoke particle per bullet is also pooled when the weapon makes smoke on each shot.
        /// </summary>
        public void createExpectedBullets(int numBullets)
        {
            for (int i = 0; i < numBullets; i++)
            {
                Bullet b = createBullet();
                bulletsList.Add(b);
                b.MarkedForRemove = true;
            }

            if (doCreateSmokeOnShoot)
                createExpectedSmokes(numBullets);
        }

        public override void shoot()
        {
            // The looping sound is refreshed on every call while ammo remains, even during
            // cooldown, so holding the trigger keeps it playing between shots.
            if ((ammoLeft > 0) && (isShootSoundContinuous))
            {
                playShootSound();
            }
            
            if ( ammoLeft <= 0 || cooldown > 0)
                return;

            // Ammo and cooldown change only for a shot that really fires; with Uzi values ammo
            // drops by 0.06 and the next shot waits 0.06 s.
            ammoLeft -= ammoPerShoot;
            cooldown = cooldownTime;

            Bullet bullet = null;
            
            //najdi bullet
            foreach (Bullet cur in bulletsList)
            {
                // The first free bullet is revived; construct also clears previousPositionSet, so
                // the Position assignment below seeds its PreviousPosition.
                if (cur.MarkedForRemove)
                {
                    bullet = cur;
                    bullet.MarkedForRemove = false;
                    bullet.Owner = Owner;
                    bullet.construct();
                    break;
                }
            }

            // The pool is full, so a new bullet joins it and stays there for later shots.
            if (bullet == null)
            {
                bullet = createBullet();
                bullet.construct();
                bullet.Owner = Owner;
                bulletsList.Add(bullet);
            }

            //zmena pozice vystupniho bodu zbrane kvuli otoceni zbrane
            bullet.Position = getOutPosition() + Owner.Position;
            bullet.shoot(Owner); //nastavi hybovy vektor

            if (isShootSoundContinuous == false)
                playShootSound();

            //byl strelen neuspesne? RICOCHET!
            smallCollider.Position = bullet.Position;
            List<Vector2> mtd = SnakesGame.Get.Level.collideWithLevelBody(smallCollider.Colliders);
            if(mtd.Count != 0)
            {
                bullet.onLevelCollision(mtd);

                bullet.stopOnCollision(smallCollider.Colliders, mtd);
            }

            didShoot = true;

            if (doCreateSmokeOnShoot)
                createSmokeOnShoot();
        }

        //hlavne pro Uzi
        public void createSmokeOnShoot()
        {
            SmokeParticle smoke = null;
            // The first free smoke is reset and reused, and a new one is added to the pool only
            // when none is free.
            foreach(SmokeParticle cur in smokesList)
            {
                if (cur.MarkedForRemove)
                {
                    smoke = cur;
                    smoke.construct();
                    break;
                }
            }

            if (smoke == null)
            {
                smoke = new SmokeParticle();
                smokesList.Add(smoke);
            }

            // Registered with the particle manager under the rocket_smoke kind before its position
            // and motion are set.
            SnakesGame.Get.Level.ParticleManager.addParticleInstance("rocket_smoke", smoke);
            
            smoke.Position = getOutPosition().toVector3() + Owner.Position.toVector3();

            // Scales the size the particle already has; Uzi's 0.4 gives a smaller puff.
            smoke.BaseSize *= smokeOnShootSize;

            smoke.BlendOneTime = 0;
            // Velocity is four times a small upward drift of 0.05 plus the shot direction jittered
            // by a random vector, scaled by a random factor starting at 0.07.
            smoke.MovementVector = 4 * (new Vector2(0f, 0.05f) + (Owner.getShootDirection(false) + SnakesGame.Random.randomHalfVector2()) * (0.07f + SnakesGame.Random.randomFloat() * 0.04f)).toVector3();
        }

        /// <summary>
        /// zjisti, jestli outPosition je blokovana steno
        /// </summary>
        public bool isOutPositionBlocked()
        {
            // Moves the shared probe, which therefore keeps no position of its own between calls.
            smallCollider.Position = getOutPosition() + Owner.Position;
            List<Vector2> mtd = SnakesGame.Get.Level.collideWithLevelBody(smallCollider.Colliders);
            return mtd.Count != 0;
        }

        public override void update(float time)
        {
            // The cooldown must never outlast the reload time.
            System.Diagnostics.Trace.Assert(cooldownTime <= reloadTime);
            didShoot = false;

            // May go slightly below zero; shoot only checks for values above zero.
            if(cooldown > 0)
                    cooldown -= time;

            if (ammoLeft <= 0)
                reloadProgress += time*Owner.ReloadingSpeed;

            // The refill always sets ammo to exactly 1. Example: reloadTime 1 and ReloadingSpeed 2
            // refill after 0.5 s of updates with an empty magazine.
            if (reloadProgress >= reloadTime)
            {
                reloadProgress = 0;
                ammoLeft = 1;
            }
        }

        public static void loadContent()
        {
            shootFlash = SnakesGame.Get.Content.Load<Texture2D>("Models/shoot_flash");

            smallCollider = new GameObject();
            smallCollider.setModel(SnakesGame.Get.Content.Load<Model>("Models/Weapons/small_collider"));

            throwSound = SnakesGame.Get.Content.Load<SoundEffect>("Weapons/throw");
        }

        public abstract Bullet createBullet();

        public void drawShootFlash(DrawParameters drawParameters)
        {
            // The quad centre sits half a flash size ahead of the muzzle along the shot direction
            // and is rotated to the shot angle.
            List<VertexPositionColorTexture> quad = RenderTools.createQuad(
                (getOutPosition() + Owner.Position + Owner.getShootDirection(false).normalizedCopy() * shootFlashSize * 0.5f).toVector3(),
                shootFlashSize, Matrix.CreateRotationZ(Owner.getShootAngle()), Vector2.Zero, Vector2.One, Color.White);

            // Jitter scale for the corners: 0.6 of the flash size, so 0.24 for Uzi's 0.4.
            float deviation = 0.6f * shootFlashSize;

            //horni roh sachovnice
            VertexPositionColorTexture vert = quad[1];
            vert.Position += (SnakesGame.Random.randomHalfVector2() * deviation).toVector3();
            quad[1] = vert;

            // Vertices 2 and 5 share one random offset, while vertex 1 gets its own.
            Vector3 rndPos = (SnakesGame.Random.randomHalfVector2() * deviation).toVector3();
            //vrchol
            vert = quad[2];
            vert.Position += rndPos;
            quad[2] = vert;

            //spodek
            vert = quad[5];
            vert.Position += rndPos;
            quad[5] = vert;


            drawParameters.cullMode = CullMode.None;
            drawParameters.transparencyMode = DrawParameters.TransparencyMode.Additive;

            // CopyTo throws if quad holds more than the array's 8 vertices; only quad.Count of
            // them are drawn.
            quad.CopyTo(quadArray);

            RenderTools.drawTexturedMesh(drawParameters, quadArray, quad.Count, shootFlash);

            // One-frame light at the jittered tip of the flash, its range 2 plus twice
            // randomFloat.
            PointLight pointLight = new PointLight();
            pointLight.position = quad[2].Position;
            pointLight.color = new Vector3(1, 1, 1);

            pointLight.range = 2 * SnakesGame.Random.randomFloat() + 2;
            pointLight.duration = 0.02f;

            pointLight.isOneFrame = true;
            pointLight.oneFrameValue = 0.15f;
            Level.Get.addLight(pointLight);
        }
        
        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
            if(shootFlashEnabled == false)
                return;

            // Two jittered copies per shot, each adding its own light; additive blending makes the
            // overlap brighter.
            if (didShoot)
            {
                for (int i = 0; i < 2; i++)
                {
                    drawShootFlash(drawParameters);
                }
            }
        }

        /// <summary>
        /// Shows the ammo left, or reload progress once empty; e.g. reloadProgress 0.25 of
        /// reloadTime 1 shows 0.25.
        /// </summary>
        public override float getAmmoBarValue()
        {
            if (ammoLeft > 0)
                return ammoLeft;

            //dostreleno, ukaz reload
            return reloadProgress / reloadTime;
        }

        /// <summary>
        /// The next update finds reloadProgress at reloadTime and sets ammo to 1, even if the
        /// magazine was not empty.
        /// </summary>
        public override void ammoCollected()
        {
            reloadProgress = reloadTime;
        }

        //Inner bullet class
        public abstract class Bullet : GameObject
        {
            //strelna rychlost
            protected float speed;

            //sila nodu, jakou kulka zatlaci do soupere (ovlivnena i hmotnosti souperova plaste)
            protected float strikeForce;
            protected float damage;
            /// <summary>
            /// When false, the owner is never damaged by its own bullet.
            /// </summary>
            protected bool hitOwner;
            /// <summary>
            /// Set by any level hit.
            /// </summary>
            protected bool targetHit;

            MotionSwingComponent motionSwingComponent;
            /// <summary>
            /// Number of sub-steps per update; each one moves and tests collisions over time /
            /// updateSteps.
            /// </summary>
            int updateSteps;

            /// <summary>
            /// playerHit gets one slot per player here, and recreatePlayerHitArray grows it if
            /// PlayersCount is larger when the bullet is fired.
            /// </summary>
            public Bullet()
            {
                playerHit = new bool[SnakesGame.Get.PlayersCount];
                motionSwingComponent = new MotionSwingComponent(this);
                motionSwingComponent.IsOwnerDamaging = true;

                IsAffectedByGravity = true;
                actionOnLevelCollision = ActionOnLevelCollision.STOP;
                RemoveOnHit = true;
                UseMovingPointCollision = true;

                includePlayerMovement = false;
                hasOwnBulletTransform = false;

                strikeForce = 1;
                damage = 0.1f;

                updateSteps = 1;
            }

            /// <summary>
            /// Clears per-shot flags, the trail and the hit array so a pooled bullet behaves like a
            /// new one.
            /// </summary>
            public override void construct()
            {
                base.construct();

                removeInNextFrame = false;
                targetHit = false;
                motionSwingComponent.construct();
                motionSwingComponent.IsOwnerDamaging = true;

                for (int i = 0; i < playerHit.Length; i++)
                    playerHit[i] = false;

                LifeTime = 0f;
                targetHit = false;
                exploded = false;
            }

            public MotionSwingComponent MotionSwingComponent
            {
                get { return motionSwingComponent; }
                set { motionSwingComponent = value; }
            }

            public int UpdateSteps
            {
                get { return updateSteps; }
                set { updateSteps = value; }
            }

            public override void setModel(Model model)
            {
                base.setModel(model);
                // Trail collision points are read from the same model as the bullet.
                motionSwingComponent.readCollisionPoints(model);
            }

            private bool removeOnHit;
            public bool RemoveOnHit
            {
                get { return removeOnHit; }
                set { removeOnHit = value; }
            }

            private bool includePlayerMovement;
            public bool IncludePlayerMovement
            {
                get {return includePlayerMovement; }
                set { includePlayerMovement = value; }
            }

            protected virtual void updateOwnTransform()
            {
            }

            /// <summary>
            /// Indexed by Player.Id and set once a player is hit, so each player takes at most one
            /// hit per shot.
            /// </summary>
            protected bool[] playerHit;
            protected bool hasOwnBulletTransform;
            /// <summary>
            /// Set by a level hit when RemoveOnHit is true; the bullet then stops moving and is
            /// removed once its trail has faded.
            /// </summary>
            protected bool removeInNextFrame;
            public override void update(float time)
            {
                // While the component's first stored point is still Vector2.Zero, the bullet is
                // turned to its flight direction and its points are recorded once before it moves.
                if (motionSwingComponent.PreviousCollisionPointsPositions[0] == Vector2.Zero)
                {   
                    if (MovementVector != Vector2.Zero)
                        Transform = Matrix.CreateRotationZ(CommonTools.angleFrom(MovementVector));
                            
               
                    motionSwingComponent.updateCollisionPoints(time);
                }

                if (removeInNextFrame)
                {
                    // A stopped bullet no longer damages the owner; its trail keeps updating until
                    // it fades, and only then is the bullet marked free.
                    motionSwingComponent.IsOwnerDamaging = false;
                    motionSwingComponent.updateCollisionPoints(time);
                    
                    if (motionSwingComponent.hasFadedAway())
                    {
                        MarkedForRemove = true;
                        return;
                    }
                }
                else
                {
                    // Example: time 0.03 with 3 steps gives three moves of 0.01 each.
                    float updateTime = time / updateSteps;

                    for (int i = 0; i < updateSteps; i++)
                    {

                        base.update(updateTime);
                        if (MovementVector != Vector2.Zero && !hasOwnBulletTransform)
                            Transform = Matrix.CreateRotationZ(CommonTools.angleFrom(MovementVector));
                        else
                            updateOwnTransform();

                        // Polygon mode adds a thin temporary triangle from the current position
                        // back to the previous one, so players and walls crossed during this step
                        // are still hit; it is removed after the tests, and Colliders must not be
                        // null here.
                        if (!UseMovingPointCollision)
                        {
                            Polygon tempPoly = new Polygon();
                            tempPoly.numPoints = 3;
                            tempPoly.setPoint(0, new Vector2(0, 0));
                            tempPoly.setPoint(1, PreviousPosition - Position);
                            tempPoly.setPoint(2, tempPoly.getPoint(1).perpendicular() * 0.01f);
                            tempPoly.Position = Position;
                            Colliders.Add(tempPoly);
                            doPlayersCollision(updateTime);
                            doLevelCollision(updateTime);
                            Colliders.RemoveAt(Colliders.Count - 1);
                        }
                        else
                        {
                            // Players are tested before the level, so a bullet that meets a player
                            // and a wall in the same step still damages the player.
                            doPlayersCollision(updateTime);
                            doLevelCollision(updateTime);
                        }

                        // The trail follows every sub-step, not just the last one.
                        motionSwingComponent.updateCollisionPoints(updateTime);
                    }
                }
            }

            Player owner;
            public Player Owner
            {
                get { return owner; }
                set { owner = value; }
            }

            bool exploded;

            /// <summary>
            /// vezme aktualni nastaveni hraccu a pripravi se na vystrel (pokud je, stary, zbytecny, nahradi novym)
            /// </summary>
            public void recreatePlayerHitArray()
            {
                // Only grows, so a longer array is kept and only its first PlayersCount slots are
                // cleared.
                if (playerHit.Length < SnakesGame.Get.PlayersCount)
                playerHit = new bool[SnakesGame.Get.PlayersCount];

                for (int i = 0; i < SnakesGame.Get.PlayersCount; i++)
                    playerHit[i] = false;
            }

            public override void draw(DrawParameters drawParameters)
            {
                // The trail is always drawn; the bullet body only while it is still in flight.
                motionSwingComponent.draw(drawParameters);
                if (!removeInNextFrame)
                    base.draw(drawParameters);
            }

            /// <summary>
            /// vystreli bullet
            /// </summary>
            public void shoot(Player player)
            {
                recreatePlayerHitArray();

                owner = player;
                // Velocity is shot direction times speed, plus the owner's own velocity when
                // IncludePlayerMovement is set.
                MovementVector = player.getShootDirection() * speed + (IncludePlayerMovement ? player.MovementVector : Vector2.Zero);

                // Keeps at least half speed: with speed 40, a combined velocity of length 15 is
                // rescaled to 20.
                if (MovementVector.Length() < speed * 0.5f)
                    MovementVector *= (speed * 0.5f) / MovementVector.Length();

                // Launching also registers the bullet with the level.
                SnakesGame.Get.Level.addGameObject(this);
            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                if (RemoveOnHit)
                    removeInNextFrame = true;
                targetHit = true;

                base.onLevelCollision(collisionResults);
            }

            public override void onPlayerCollision(Player player, List<Vector2> collisionResults)
            {
                // The owner is skipped unless hitOwner is set.
                if (owner != null && player == owner && !hitOwner)
                    return;

                if (playerHit[player.Id])
                    return;

                playerHit[player.Id] = true;

                // The push follows the flight direction with length strikeForce; a zero velocity
                // gives no push.
                Vector2 forceVector = MovementVector;

                if (forceVector != Vector2.Zero)
                    forceVector.Normalize();

                forceVector *= strikeForce;

                Vector2 hitPosition = Position;
                bool eventHappened;
                // The hit point is the swept contact on the player's colliders, or the bullet's
                // position if the sweep finds none.
                Vector2 collisionPosition = Polygon.movingPointCollision(player.Colliders, PreviousPosition, Position, out eventHappened);
                if (eventHappened)
                    hitPosition = collisionPosition;

                player.getHit(Owner.DamageAmplification * damage, forceVector, hitPosition);
            }

            /// <summary>
            /// Runs once per construct. Each player closer than range is hit with damage and push
            /// scaled linearly by distance; e.g. range 4 and distance 1 give a factor of 0.75, so
            /// 75% damage and a push of 0.75 * strikeForce away from the bullet.
            /// </summary>
            public void explode(float range)
            {
                if (exploded)
                    return;

                foreach (Player player in SnakesGame.Get.Level.Players)
                {
                    Vector2 distVector = player.Position - Position;

                    if (distVector.Length() < range)
                    {
                        Vector2 forceVector = distVector;

                        if (forceVector != Vector2.Zero)
                            forceVector.Normalize();

                        float exploForceFactor = 1f - (distVector.Length() / range);

                        player.getHit(Owner.DamageAmplification * damage * exploForceFactor, forceVector * exploForceFactor * strikeForce, player.Position);
                    }
                }

                {
                    PointLight pointLight = new PointLight();
                    pointLight.position = Position.toVector3();

                    // The light colour depends on the name of the loaded level.
                    if (Level.Get.loadedLevel.Equals("icyland"))
                        pointLight.color = new Vector3(1, 0.50196078431372549019607843137255f, 0.33333333333333333333333333333333f);
                    else
                        pointLight.color = new Vector3(1, 0.36862745098039215686274509803922f, 0.00f);
                    // The light reaches 15 units and lasts 2 seconds, whatever the explosion
                    // range.
                    pointLight.range = 3 * 5f;
                    pointLight.duration = 2f;

                    Level.Get.addLight(pointLight);

                    ParticleAction.createExplosion(Position, range);

                    exploded = true;
                }
            }
        }
    }
}
