using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace Snakes
{
    /// <summary>
    /// Rope that can be shot from players.
    /// </summary>
    public class Rope : GameObject
    {
        private Player player;
        private bool isHooked = false;
        private static SoundEffect soundOnHit;
        private bool isLaunched = false;
        /// <summary>
        /// Pulls the rope end down while it is not hooked.
        /// </summary>
        private float gravity = GameParameters.Gravity;

        /// <summary>
        /// Initialize new rope.
        /// </summary>
        /// <param name="player">Player that owns the rope.</param>
        public Rope(Player player)
        {
            this.player = player;
            UseMovingPointCollision = true;
        }

        /// <summary>
        /// Set model of the object.
        /// </summary>
        /// <param name="model">Model of the rope.</param>
        public override void setModel(Model model)
        {
            base.setModel(model);
            createAdditionalBonesTransforms();
        }

        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
            soundOnHit = SnakesGame.Get.Content.Load<SoundEffect>("Player/rope_hit");
        }

        /// <summary>
        /// Hook state of the rope.
        /// </summary>
        public bool IsHooked
        {
            get { return isHooked; }
            set 
            {
                // Hooking stops the rope and plays the hit sound.
                isHooked = value;
                if (isHooked == true)
                {
                    MovementVector = new Vector2(0);
                    SoundManager.Get.playSingleSound(soundOnHit, 1f);
                }
            }
        }
        /// <summary>
        /// True if the rope is launched.
        /// </summary>
        public bool IsLaunched
        {
            get { return isLaunched; }
            set 
            { 
                isLaunched = value;
                // Setting the launch state always clears the hook without playing the sound.
                isHooked = false;
            }
        }
        /// <summary>
        /// Launch the rope.
        /// </summary>
        /// <param name="direction">Direction (angle).</param>
        /// <param name="directionV2">Direction (vector).</param>
        /// <param name="speed">Flight speed of the rope.</param>
        public void launch(float direction, Vector2 directionV2, float speed)
        {
            IsHooked = false;
            IsLaunched = true;
            MovementVector = directionV2 * speed;
            Transform = Matrix.CreateRotationZ(direction);
            // Prevents the first collision sweep from running from a stale position.
            PreviousPositionSet = false;

            SoundManager.Get.playSingleSound(ShootingWeapon.throwSound, 1f);
        }

        /// <summary>
        /// Updates the game object with passed time in seconds.
        /// </summary>
        /// <param name="time">Time in s.</param>
        public override void update(float time)
        {
            base.update(time);

            if (!isHooked)
            {
                movementVector.Y -= gravity * time;
            }

            if (IsLaunched && !IsHooked && PreviousPositionSet)
            {
                bool didCollide = false;
                Vector2 collision = Polygon.movingPointCollision(SnakesGame.Get.Level.Colliders, PreviousPosition, Position, out didCollide);
                if (didCollide)
                {
                    // Nudges the hook 0.1 units along the flight direction, past the hit point.
                    Position = collision + MovementVector.normalizedCopy() * 0.1f;
                    IsHooked = true;
                }
            }

            // Points the rope from the player toward its end and stretches the ROPE bone to their
            // distance.
            Transform = Matrix.CreateRotationZ(CommonTools.angleFrom(Position - player.Position));
            bonesRotations[model.Bones["ROPE"].Index] = Matrix.CreateScale(new Vector3((Position - player.Position).Length(), 1, 1));
        }

        /// <summary>
        /// Draw the rope.
        /// </summary>
        /// <param name="drawParameters">Parameters of drawing.</param>
        public override void draw(DrawParameters drawParameters)
        {
            DrawParameters dp = drawParameters;
            // Always drawn over the level geometry, without lighting, and only while launched.
            dp.depthTestFunction = CompareFunction.Always;
            dp.lightningEnabled = false;
            if(isLaunched)
                base.draw(dp);
        }
    }
}
