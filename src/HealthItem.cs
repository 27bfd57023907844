/*
 * A falling pickup that rests on level geometry and heals the player who touches it by 0.3, then
 * removes itself through Item's collision handling. loadContent must run before construction,
 * since the constructor reads the static model.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Snakes
{
    public class HealthItem : Item
    {
        #region Static stuff

        static Model staticModel;

        public static void loadContent()
        {
            staticModel = SnakesGame.Get.Content.Load<Model>("Models/health");
        }

        #endregion

        public HealthItem()
        {
            setModel(staticModel);
        }

        public override void update(float time)
        {
            base.update(time);
            // Runs level collision after the base update, so the STOP action set by Item holds the
            // item on terrain.
            doLevelCollision(time);
            
        }

        public override void onLevelCollision(List<Vector2> collisionResults)
        {
            base.onLevelCollision(collisionResults);
        }

        public override void onPlayerCollision(Player player)
        {
            // Heals before calling the base, which marks the item for removal.
            player.getHealed(0.3f);
            base.onPlayerCollision(player);
        }

    }
}
