/*
 * A power-up that shows a shared shield model drawn with blend transparency and is checked against
 * the level on every update. When a player touches it, it calls the player's shieldCollected
 * before the base item handling. loadContent must run before construction, because the constructor
 * passes in the static model.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    /// <summary>
    /// Provides shield for player.
    /// </summary>
    public class ShieldItem : Item
    {
        /// <summary>
        /// Load all static contents.
        /// </summary>
        public static void loadContent()
        {
            staticModel = SnakesGame.Get.Content.Load<Model>("Models/Shield");
        }

        private static Model staticModel;

        public ShieldItem()
            : base()
        {
            setModel(staticModel);
        }

        public override void update(float time)
        {
            base.update(time);
            doLevelCollision(time);
        }

        public override void onLevelCollision(List<Microsoft.Xna.Framework.Vector2> collisionResults)
        {
            base.onLevelCollision(collisionResults);
        }

        public override void onPlayerCollision(Player player)
        {
            // The shield is applied first, then the base item reacts to the pickup.
            player.shieldCollected();

            base.onPlayerCollision(player);
        }

        public override void draw(DrawParameters drawParameters)
        {
            // The blend mode is set on the passed copy, so the transparency applies only to this
            // draw.
            drawParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;

            base.draw(drawParameters);
        }
    }
}
