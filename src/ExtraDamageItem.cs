/*
 * A pickup that shares one statically loaded model, runs level collision on every update, gives
 * extra damage to the player who touches it and is drawn with blended transparency. loadContent
 * must run before the first instance is built.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class ExtraDamageItem : Item
    {
        private static Model staticModel;
        public static Model StaticModel
        {
            get { return ExtraDamageItem.staticModel; }
            set { ExtraDamageItem.staticModel = value; }
        }

        public static void loadContent()
        {
            staticModel = SnakesGame.Get.Content.Load<Model>("Models/Extra_Damage");
        }

        public ExtraDamageItem()
        {
            this.setModel(staticModel);
        }
        public override void update(float time)
        {
            base.update(time);
            // Level collision runs after the base update, with the same frame time.
            doLevelCollision(time);
        }

        public override void onLevelCollision(List<Vector2> collisionResults)
        {
            base.onLevelCollision(collisionResults);
        }

        public override void onPlayerCollision(Player player)
        {
            // The player's bonus is applied before the base item handling runs.
            player.extraDamageCollected();
            base.onPlayerCollision(player);
        }

        public override void draw(DrawParameters drawParameters)
        {
            // Forces blended transparency on this item's copy of the parameters.
            drawParameters.transparencyMode = DrawParameters.TransparencyMode.Blend;
            base.draw(drawParameters);
        }
    }
}
