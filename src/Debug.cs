/*
 * Global debug switches and scratch values, kept as public statics; every flag starts off.
 */
using System.Diagnostics;

namespace Snakes
{
    class Debug
    {
        public static bool drawNavNodes = false;
        public static bool miniMapPreparation = false;
        public static bool doBloodTest = false;
        public static bool drawSafeArea = false;

        public static string screenDrawString = "";
        public static int perUpdateCounter = 0;
    }
}
