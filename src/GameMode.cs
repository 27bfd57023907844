/*
 * Base for game modes, with empty virtual hooks for start, per-frame update and draw, per-player
 * UI and death events. enter makes a mode the current one. setupPlayersSetupMenu opens the player
 * setup menu with the given number of windows and binds the first window to a controller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class GameMode
    {
        public GameMode()
        {
        }

        public static void loadContent()
        {
        }

        public virtual void start()
        {
        }

        public virtual void update(float time)
        {
        }

        public virtual void draw(SpriteBatch spriteBatch)
        {
        }

        public virtual void enter()
        {
            SnakesGame.Get.CurrentMode = this;
        }

        public virtual void onEnter()
        {
        }

        public virtual void onLeave()
        {
        }

        public virtual void playerDied(Player player)
        {
        }

        public virtual void drawPlayerUI(SpriteBatch spriteBatch, Player player)
        {
        }

        public void setupPlayersSetupMenu(int numPlayers)
        {
            SnakesGame.Get.setCurrentMenu(PlayersSetupMenu.Get);
            PlayersSetupMenu.Get.setNumWindows(numPlayers);

            Controller controller;
            // On Xbox the first window gets the gamepad of the main player index; elsewhere it
            // gets a controller built from whichever input source pressed accept.
            if (SnakesGame.IsXbox)
                controller = new GamePadController(SnakesGame.Get.MainPlayerIndex);
            else
                controller = SnakesGame.Get.AnyController.createControllerFromAcceptSource();

            PlayersSetupMenu.Get.Windows[0].ActiveController = controller;
        }
    }
}
