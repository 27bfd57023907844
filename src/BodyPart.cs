/*
 * A body part is a loose piece of a player that registers itself with the level when it is built,
 * falls under gravity, bounces off level geometry and leaves a trail of blood while it moves fast.
 * Each bounce takes 10% off its speed, and once its LifeTime passes 4 seconds update marks it for
 * removal. loadContent must run before the first instance is built, because the constructor hands
 * over the shared static model.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace Snakes
{
    class BodyPart : GameObject
    {
        /// <summary>
        /// Seconds of LifeTime after which update marks the part for removal.
        /// </summary>
        private float removeAfterTime;
        /// <summary>
        /// Shared by all body parts and null until loadContent runs.
        /// </summary>
        private static Model model;
        /// <summary>
        /// Seconds since the last blood spawn; createBlood's caller sets it back to zero.
        /// </summary>
        private float lastBloodCreated;

        public BodyPart()
        {
            lastBloodCreated = 0;
            setModel(model);
            BounceFactor = 0.3f;
            BounceTreshold = 4;
            removeAfterTime = 4f;
            actionOnLevelCollision = ActionOnLevelCollision.BOUNCE;
            IsAffectedByGravity = true;
            // Building the object is enough to put it in play, because the level list gets it
            // here.
            SnakesGame.Get.Level.addGameObject(this);
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        /// <param name="content">Content manager to load from.</param>
        public static void loadContent(ContentManager content)
        {
            model = content.Load<Model>("models/player_bodypart");
        }

        private void createBlood()
        {
            Blood blood = new Blood();
            // The blood starts with half the part's velocity and the same position; nothing here
            // keeps a reference to it.
            blood.MovementVector = MovementVector * 0.5f;
            blood.Position = Position;
            blood.Size = 0.15f;
        }

        /// <summary>
        /// Updates the game object with passed time in seconds.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public override void update(float time)
        {
            base.update(time);
            lastBloodCreated += time;
            // At most one blood spawn per 0.4 s, and only while speed is above 1. At 60 frames per
            // second that is about one drop every 25 frames.
            if (lastBloodCreated > 0.4f && movementVector.Length() > 1f)
            {
                createBlood();
                lastBloodCreated = 0;
            }
            doLevelCollision(time);
            if (LifeTime > removeAfterTime)
            {
                MarkedForRemove = true;
            }
        }

        /// <summary>
        /// Called when game object bounced after collision.
        /// </summary>
        /// <param name="collisionResults">Collision results.</param>
        public override void onLevelCollision(List<Vector2> collisionResults)
        {
            base.onLevelCollision(collisionResults);
            // Speed 10 becomes 9 after one bounce and 8.1 after two.
            MovementVector -= MovementVector * 0.1f;
        }
    }
}
