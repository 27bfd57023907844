/*
 * Base for pickups that fall under gravity, stop on level contact, and check for overlap with
 * players each update. An item is marked for removal on a player's touch or once its lifetime
 * passes removeAfter. Subclasses override onPlayerCollision and call the base so the item is
 * removed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Snakes
{
    public class Item : GameObject
    {
        private float removeAfter;
        public float RemoveAfter
        {
            get { return removeAfter; }
            set { removeAfter = value; }
        }

        public Item()
        {
            IsAffectedByGravity = true;
            actionOnLevelCollision = GameObject.ActionOnLevelCollision.STOP;

            // Items disappear after 30 seconds by default.
            removeAfter = 30;
        }

        public override void update(float time)
        {
            base.update(time);

            // Every overlapping player gets the callback, so two players touching in the same
            // frame both receive the effect, because removal only sets a mark.
            foreach (Player p in SnakesGame.Get.Level.collideWithPlayers(Colliders))
                onPlayerCollision(p);

            if (LifeTime > removeAfter)
                MarkedForRemove = true;

        }

        public virtual void onPlayerCollision(Player player)
        {
            MarkedForRemove = true;
        }

    }
}
