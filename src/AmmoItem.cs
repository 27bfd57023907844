/*
 * A pickup whose shared model is loaded by loadContent, which must run before any AmmoItem is
 * constructed because the constructor reads it. Each update also checks for level collisions.
 * Touching a player calls ammoCollected on that player before the base pickup handling runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Snakes
{
    public class AmmoItem : Item
    {
        static Model staticModel;

        public static void loadContent()
        {
            staticModel = SnakesGame.Get.Content.Load<Model>("Models/Ammo");
        }

        public AmmoItem()
            : base()
        {
            setModel(staticModel);
        }

        override public void update(float time)
        {
            base.update(time);
            doLevelCollision(time);
        }

        override public void onLevelCollision(List<Vector2> collisionResults)
        {
            base.onLevelCollision(collisionResults);
        }

        override public void onPlayerCollision(Player player)
        {
            player.ammoCollected();
            base.onPlayerCollision(player);
        }
    }
}
