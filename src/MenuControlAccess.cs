using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    /// <summary>
    /// Class that provides some shortcuts to control access in menu.
    /// </summary>
    public static class MenuControlAccess
    {
        /// <summary>
        /// True if Accept input for menu was pressed.
        /// </summary>
        public static bool Accept
        {
            get 
            {
                // On Xbox outside custom and survival modes, only the main controller drives
                // menus; otherwise any controller does.
                if (SnakesGame.IsXbox && !(SnakesGame.Get.CurrentMode is CustomMode) && !(SnakesGame.Get.CurrentMode is SurvivalMode))
                {
                    return SnakesGame.Get.MainController.accept;
                }
                else
                {
                    return SnakesGame.Get.AnyController.Accept;
                }
            }
        }

        /// <summary>
        /// True if Back input for menu was pressed.
        /// </summary>
        public static bool Back
        {
            get
            {
                if (SnakesGame.IsXbox && !(SnakesGame.Get.CurrentMode is CustomMode) && !(SnakesGame.Get.CurrentMode is SurvivalMode))
                {
                    return SnakesGame.Get.MainController.back;
                }
                else
                {
                    return SnakesGame.Get.AnyController.Back;
                }
            }
        }

        /// <summary>
        /// Vertical change (like up arrow key).
        /// </summary>
        public static int YChange
        {
            get
            {
                if (SnakesGame.IsXbox && !(SnakesGame.Get.CurrentMode is CustomMode) && !(SnakesGame.Get.CurrentMode is SurvivalMode))
                {
                    // The Xbox path reads stepped StepY, while the other path reads the YAxis
                    // value.
                    return SnakesGame.Get.MainController.StepY;
                }
                else
                {
                    return SnakesGame.Get.AnyController.YAxis;
                }
            }
        }

        /// <summary>
        /// Horizontal change (like right arrow key).
        /// </summary>
        public static int XChange
        {
            get
            {
                if (SnakesGame.IsXbox && !(SnakesGame.Get.CurrentMode is CustomMode) && !(SnakesGame.Get.CurrentMode is SurvivalMode))
                {
                    // The Xbox path reads StepX, while the other path reads XAxis.
                    return SnakesGame.Get.MainController.StepX;
                }
                else
                {
                    return SnakesGame.Get.AnyController.XAxis;
                }
            }
        }
    }
}
