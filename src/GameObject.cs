/*
 * Moves a drawable object by velocity with optional gravity, reads collision and outline polygons
 * from its model, and resolves hits with the level and with players. Each update saves the
 * previous position, applies gravity and then integrates velocity into Position.
 * doPlayersCollision and doLevelCollision, run after update as Bullet does, test either a swept
 * point from PreviousPosition to Position or the collider polygons. Setting Position keeps every
 * collider and outline polygon aligned with the object, and the first assignment after construct
 * also seeds PreviousPosition. On a level hit the object stops, is marked for removal or bounces
 * with friction, depending on actionOnLevelCollision, and onLevelCollision is then called for
 * subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Snakes
{
    public class GameObject : DrawableObject
    {
        /// <summary>
        /// Set by a level hit when the action is REMOVE; the pools in ShootingWeapon treat a true
        /// value as a free object that can be reused.
        /// </summary>
        private bool markedForRemove;
        /// <summary>
        /// Cleared by construct so that the next Position assignment copies the new position into
        /// PreviousPosition instead of keeping the stale or zero one.
        /// </summary>
        private bool previousPositionSet;
        private Vector2 previousPosition;
        /// <summary>
        /// Speed lost per second while bouncing; at 20 with a 0.016 s step the speed drops by 0.32.
        /// </summary>
        protected float friction;
        /// <summary>
        /// Null when the model has no mesh under a COL bone, so every user must check before
        /// iterating.
        /// </summary>
        private List<Polygon> colliders;
        /// <summary>
        /// Null when the model has no mesh under an OUTLINE_ bone.
        /// </summary>
        private List<Polygon> outline;
        private bool collisionEnabled;
        protected Vector2 movementVector;
        private float lifeTime;
        private bool isAffectedByGravity;

        /// <summary>
        /// One bag per distinct world X at which an outline polygon starts or ends, filled and
        /// sorted by setModel.
        /// </summary>
        public List<Polygon.PolygonsBag> polygonsBags = new List<Polygon.PolygonsBag>();
        
        public GameObject()
            : base()
        {
            CollisionEnabled = true;
            friction = 20;

            lifeTime = 0;
            isAffectedByGravity = false;
        }

        /// <summary>
        /// Resets per-use state so a pooled object behaves like a new one; collision, gravity and
        /// bounce settings are kept.
        /// </summary>
        public override void construct()
        {
            base.construct();
            lifeTime = 0;
            markedForRemove = false;
            previousPositionSet = false;
            previousPosition = Vector2.Zero;
            movementVector = Vector2.Zero;
        }

        public bool MarkedForRemove
        {
            get { return markedForRemove; }
            set { markedForRemove = value; }
        }

        public bool PreviousPositionSet
        {
            get { return previousPositionSet; }
            set { previousPositionSet = value; }
        }

        public override Vector2 Position
        {
            set 
            { 
                base.Position = value;

                // Colliders must also recompute their bounding rect after each move, while outline
                // polygons only follow the position.
                if (colliders != null)
                {
                    foreach (Polygon poly in colliders)
                    {
                        poly.Position = position;
                        poly.computeBoundingRect();
                    }
                }

                if (outline != null)
                {
                    foreach (Polygon poly in outline)
                    {
                        poly.Position = position;
                    }
                }

                // With no earlier position, previous is made equal to current, so the first sweep
                // covers zero distance instead of starting at the origin.
                if (previousPositionSet == false)
                {
                    previousPositionSet = true;

                    PreviousPosition = Position;
                }
            }
        }

        public Vector2 PreviousPosition
        {
            get { return previousPosition; }
            set { previousPosition = value; }
        }

        public bool CollisionEnabled
        {
            get { return collisionEnabled; }
            set { collisionEnabled = value; }
        }

        public List<Polygon> Colliders
        {
            get { return colliders; }
        }

        public List<Polygon> Outline
        {
            get { return outline; }
        }

        /// <summary>
        /// Bags are matched by exact float equality of x, so two outline pieces sharing an edge at,
        /// say, x = 3.5 land in one bag; a polygon whose min and max X are equal goes into the same
        /// bag twice.
        /// </summary>
        private void addToBag(float x, Polygon polygon)
        {
            Polygon.PolygonsBag bag = polygonsBags.Find((Polygon.PolygonsBag polygonBag) => { return polygonBag.x == x; });

            if (bag == null)
            {
                bag = new Polygon.PolygonsBag();

                polygonsBags.Add(bag);
                bag.x = x;
            }

            bag.polygons.Add(polygon);
        }

        public override void setModel(Model model)
        {
            base.setModel(model);

            colliders = new List<Polygon>();
            outline = new List<Polygon>();

            // A mesh counts as a collider when its own bone or its parent bone name starts with
            // COL; outlines use the OUTLINE_ prefix the same way.
            foreach (ModelMesh m in model.Meshes)
            {
                if ((m.ParentBone.Name.StartsWith("COL")) || (m.ParentBone.Parent.Name.StartsWith("COL")))
                {
                    colliders.Add(new Polygon());
                    colliders.Last().readFromModelMesh(m);
                }
                
            }

            foreach (ModelMesh m in model.Meshes)
            {
                if ((m.ParentBone.Name.StartsWith("OUTLINE_")) || (m.ParentBone.Parent.Name.StartsWith("OUTLINE_")))
                {

                    outline.Add(new Polygon());
                    outline.Last().readFromModelMesh(m);
                }
            }

            if (outline.Count > 0)
            {
                foreach (Polygon polyRect in outline)
                {
                    // Extents become world X by adding the polygon's position, and each polygon
                    // goes into the bag of its left edge and the bag of its right edge.
                    float min = polyRect.Min.X + polyRect.Position.X;
                    float max = polyRect.Max.X + polyRect.Position.X;
                    addToBag(min, polyRect);
                    addToBag(max, polyRect);
                }

                // Uses PolygonsBag's own comparison.
                polygonsBags.Sort();
            }

            // Empty lists become null, which the Position setter checks before iterating.
            if (colliders.Count == 0)
                colliders = null;

            if (outline.Count == 0)
                outline = null;
        }

        public Model getModel()
        {
            return model;
        }

        /// <summary>
        /// aktualni hybovy vektor
        /// </summary>
        public virtual Vector2 MovementVector
        {
            get { return movementVector; }
            set { movementVector = value; }
        }

        /// <summary>
        /// updatuje gravitaci
        /// </summary>
        protected void updateGravity(float time)
        {
            // Pulls the Y velocity down by 11.7 units per second (0.3 * 39); with time 0.1 the
            // vertical speed drops by 1.17. It goes through the virtual MovementVector, so
            // overrides see the change.
            if (isAffectedByGravity)
                MovementVector -= new Vector2(0, time * 0.3f * 39);
        }

        /// <summary>
        /// updatuje pozici na zaklade pohybu
        /// </summary>
        protected void updateMovement(float time)
        {
            // Euler step: velocity (2, 0) over 0.5 s moves the object by (1, 0).
            Position += movementVector * time;
        }

        public float LifeTime
        {
            get { return lifeTime; }
            set { lifeTime = value; }
        }

        public override void update(float time)
        {
            lifeTime += time;

            // Saved before moving so the collision methods can sweep from where the object was to
            // where it is now.
            previousPosition = Position;
            updateGravity(time);
            updateMovement(time);

            base.update(time);
        }

        /// <summary>
        /// Fraction of the speed along the surface normal that a strong bounce keeps.
        /// </summary>
        float bounceFactor = 0.3f;

        public float BounceFactor
        {
            set { bounceFactor = value; }
            get { return bounceFactor; }
        }

        /// <summary>
        /// A velocity change across the normal at or below this size makes the object slide instead
        /// of bounce.
        /// </summary>
        float bounceTreshold = 1f;

        public float BounceTreshold
        {
            set { bounceTreshold = value; }
            get { return bounceTreshold; }
        }

        public bool bounce(Vector2 MTD, float time)
        {
            // Below 0.25 speed the object is stopped and false is returned, so tiny residual
            // motion does not keep bouncing.
            if (movementVector.Length() < 0.25f)
            {
                movementVector = new Vector2(0);
                return false;

            }

            // MTD is a value copy, so normalizing it leaves the caller's vector unchanged.
            MTD.Normalize();

            Vector2 newVector = Vector2.Reflect(movementVector, MTD);

            // movement minus reflected is twice the normal part; adding (1 - b)/2 of it back
            // leaves the normal part reversed and scaled by BounceFactor b. Example: v = (0,-10),
            // normal (0,1), b = 0.3: reflected (0,10), difference (0,-20), result (0,10) + 0.35 *
            // (0,-20) = (0,3). At or below the threshold, adding half cancels the normal part, so
            // (2,-0.4) becomes (2,0).
            if ((movementVector - newVector).Length() > bounceTreshold)
                newVector = newVector + (movementVector - newVector) * (1 - (1 + bounceFactor) / 2);
            else
                newVector = newVector + (movementVector - newVector) * 0.5f;

            movementVector = newVector;

            return true;
        }


        public bool IsAffectedByGravity
        {
            get { return isAffectedByGravity; }
            set { isAffectedByGravity = value; }
        }

        public ActionOnLevelCollision actionOnLevelCollision;

        public enum ActionOnLevelCollision
        {
            STOP,
            REMOVE,
            BOUNCE
        }

        bool useMovingPointCollision;
        public bool UseMovingPointCollision
        {
            set { useMovingPointCollision = value; }
            get { return useMovingPointCollision; }
        }

        /// <summary>
        /// zkotroluje a zpracuje kolize s levelem
        /// </summary>
        public void doLevelCollision(float time)
        {
            if (CollisionEnabled == false)
                return;

            // Objects at rest are not tested at all.
            if (MovementVector != new Vector2(0))
            {
                bool eventHappened = false;
                List<Vector2> collisionResults = null;
                // Moving-point mode snaps Position to the swept contact and leaves
                // collisionResults null; polygon mode returns one minimum translation vector per
                // overlap.
                if (UseMovingPointCollision)
                {
                    Position = Polygon.movingPointCollision(SnakesGame.Get.Level.Colliders, previousPosition, Position, out eventHappened);
                }
                else
                {
                    collisionResults = SnakesGame.Get.Level.collideWithLevelBody(Colliders);
                    eventHappened = collisionResults.Count > 0;
                }

                if (eventHappened)
                {
                    // onLevelCollision runs after whichever action applies, and in moving-point
                    // mode it receives null.
                    if (actionOnLevelCollision == ActionOnLevelCollision.STOP)
                        stopOnCollision(SnakesGame.Get.Level.Colliders, collisionResults);

                    if (actionOnLevelCollision == ActionOnLevelCollision.REMOVE)
                        MarkedForRemove = true;

                    if (actionOnLevelCollision == ActionOnLevelCollision.BOUNCE)
                    {
                        foreach(Vector2 mtd in collisionResults)
                        {
                            bounce(mtd, time);
                            // Each MTD bounces the velocity, then the object is pushed back 1%
                            // further than the overlap so it ends just clear of the surface.
                            Position -= mtd * 1.01f;
                        }
                        
                        Vector2 movVectorNorm = movementVector;
                        movVectorNorm.Normalize();
                        // Friction removes friction * time from the speed along its own direction;
                        // if that exceeds the speed the object stops instead of reversing.
                        // Example: speed 0.2 against 20 * 0.016 = 0.32 becomes zero.
                        if(MovementVector.Length() >= friction * time)
                            MovementVector -= movVectorNorm * friction * time;
                        else
                            MovementVector = new Vector2(0);

                        if (MovementVector == new Vector2(0))
                        {
                            // A stopped object returns to where it was before this step's move.
                            Position = PreviousPosition;
                        }

                        // Still overlapping after the push-out, so the velocity is zeroed to keep
                        // it from going deeper.
                        if (SnakesGame.Get.Level.collideWithLevelBody(Colliders).Count > 0)
                        {
                            MovementVector = Vector2.Zero;
                        }
                    }

                    onLevelCollision(collisionResults);
                }
            }
        }

        /// <summary>
        /// Leaves the object at rest and free of gravity. Moving-point mode sweeps PreviousPosition
        /// to Position again against the given colliders and snaps to the contact; polygon mode
        /// undoes only the first MTD.
        /// </summary>
        public void stopOnCollision(List<Polygon> colliders, List<Vector2> collisionResults)
        {
            if (UseMovingPointCollision)
            {
                IsAffectedByGravity = false;
                bool eventHappened;
                Vector2 collisionPosition = Polygon.movingPointCollision(colliders, PreviousPosition, Position, out eventHappened);

                if (eventHappened)
                    Position = collisionPosition;

                MovementVector = new Vector2(0);
            }
            else
            {
                Position -= collisionResults[0];
                IsAffectedByGravity = false;

                MovementVector = Vector2.Zero;
            }
        }

        /// <summary>
        /// zkontroluje a zpracuje kolize s hraci
        /// </summary>
        public void doPlayersCollision(float time)
        {
            if (CollisionEnabled == false)
                return;

            Level level = SnakesGame.Get.Level;
            // Dead players are skipped, and each hit calls onPlayerCollision with null results,
            // also in polygon mode where the overlap list is only counted.
            foreach (Player player in level.Players)
            {
                if (player.IsDead)
                    continue;

                bool eventHappened = false;

                if (UseMovingPointCollision)
                {
                    Polygon.movingPointCollision(player.Colliders, PreviousPosition, Position, out eventHappened);
                }
                else
                {
                    eventHappened = Polygon.polygonListsCollision(this.Colliders, player.Colliders).Count > 0;
                }

                if (eventHappened)
                    onPlayerCollision(player, null);
            }
        }

        /// <summary>
        /// Empty hook; Bullet overrides it to apply damage.
        /// </summary>
        public virtual void onPlayerCollision(Player player, List<Vector2> collisionResults)
        {
        }

        /// <summary>
        /// Must run after the graphics device and content manager exist.
        /// </summary>
        public static void loadContent()
        {
            vertexPositionColorTextureDeclaration = new VertexDeclaration(SnakesGame.Get.GraphicsDevice, VertexPositionColorTexture.VertexElements);

            motionModel = SnakesGame.Get.Content.Load<Model>("Models/motion");
        }

        static Model motionModel;

        static VertexDeclaration vertexPositionColorTextureDeclaration;

        public override void draw(DrawParameters drawParameters)
        {
            base.draw(drawParameters);
        }

        /// <summary>
        /// Empty hook; Bullet overrides it to flag itself for removal.
        /// </summary>
        public virtual void onLevelCollision(List<Vector2> collisionResults)
        {

        }
    }
}
