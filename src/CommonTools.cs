using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    /// <summary>
    /// Static helpers shared by drawing, menus and game objects.
    /// </summary>
    public static class CommonTools
    {
        private static float adjustmentFloatScale = 1.0f;
        /// <summary>
        /// Stored as a scale of the initial value, so changing AdjustmentFloatInitValue rescales
        /// the current value too.
        /// </summary>
        public static float AdjustmentFloat { get { return adjustmentFloatScale * adjustmentFloatInitValue; } set { adjustmentFloatScale = value / adjustmentFloatInitValue; } }

        private static float adjustmentFloatInitValue = 1.0f;
        public static float AdjustmentFloatInitValue { get { return adjustmentFloatInitValue; } set { adjustmentFloatInitValue = value; } }
    
        /// <summary>
        /// returns angle between positive x semi-axis and given vector
        /// </summary>
        /// <param name="vector">nonzero vector</param>
        public static float angleFrom(this Vector2 vector)
        {
            // A zero vector normalizes to NaN, so callers must pass a nonzero vector.
            vector.Normalize();
            // Acos gives [0, pi]; the sign of Y extends this to (-pi, pi], for example (0, -1)
            // gives -pi/2.
            return ((vector.Y < 0) ? -1 : 1) * ((float) Math.Acos(vector.X));
        }

        /// <summary>
        /// returns smaller distance between two angles
        /// </summary>
        /// <param name="alpha">angle 1</param>
        /// <param name="beta">angle 2</param>
        public static float angleDistance(float alpha, float beta)
        {
            float retval = Math.Abs(alpha - beta);
            // Assumes both angles lie within one turn of each other; for example 0.1 and 6.2 give
            // about 0.18 rather than 6.1.
            if (retval > MathHelper.Pi) retval = 2 * MathHelper.Pi - retval;
            return retval;
        }

        /// <summary>
        /// converts HSV to RGB color space.
        /// H - hue - values [0, 360]
        /// S - saturation - values [0, 1]
        /// V - value - values [0, 1]
        /// </summary>
        public static Vector3 HSVtoRGB(float h, float s, float v)
        {
            Vector3 retval = Vector3.Zero;

            // Zero saturation is grey: all three channels equal the value.
            if (s == 0.0f)
            {
                retval = new Vector3(v);
                return retval;
            }

            float hue = h;
            float sat = s;
            float val = v;
            
            // Splits the 360-degree hue into six 60-degree sectors; hi picks the sector and f the
            // position inside it.
            hue = (hue % 360.0f) / 60.0f;

            int hi = (int) Math.Floor(hue);
            float f = hue - hi;
            float p = val * (1.0f - sat);
            float q = val * (1.0f - sat * f);
            float t = val * (1.0f - sat * (1.0f - f));

            switch (hi)
            {
                case 0: retval.X = val; retval.Y = t; retval.Z = p; break;
                case 1: retval.X = q; retval.Y = val; retval.Z = p; break;
                case 2: retval.X = p; retval.Y = val; retval.Z = t; break;
                case 3: retval.X = p; retval.Y = q; retval.Z = val; break;
                case 4: retval.X = t; retval.Y = p; retval.Z = val; break;
                default: retval.X = val; retval.Y = p; retval.Z = q; break;
            }      

            return retval;
        }

        /// <summary>
        /// breaks given text into lines
        /// </summary>
        /// <param name="horizontalSpace">space restriction for horizontal size of string</param>
        /// <param name="textArg">string to break</param>
        public static List<string> breakTextIntoLines(float horizontalSpace, string textArg, float fontSize)
        {
            string text = (string) textArg.Clone();
            List<string> retval = new List<string>();

            // Each pass peels one line off the front of text until nothing is left.
            while (text != "")
            {
                string workingString = (string) text.Clone();

                //check for one wholl word exceeding horizontal space restriction...
                while (GameUI.MainFont.MeasureString(workingString).X * fontSize > horizontalSpace)
                {
                    int indexLastExceeding = workingString.LastIndexOf(' ');

                    // A single word wider than the limit is kept whole and overflows the line.
                    if (indexLastExceeding == -1) //if a longer word presents, we have problem! just use rest of text
                        break;

                    workingString = workingString.Substring(0, indexLastExceeding);
                }
                
                //check if wholl is the first word
                if (workingString.Length == 0)
                {
                    int length = 0;

                    if (text.IndexOf(' ') != -1)
                        length = text.IndexOf(' ') + 1;
                    else
                        length = text.Length;

                    workingString = text.Substring(0, length);
                }

                // Cut before the leading space is dropped, so the consumed length matches what was
                // taken from text.
                text = text.Substring(workingString.Length);

                //remove first character if it is a space
                if (workingString[0] == ' ')
                    workingString = workingString.Substring(1, workingString.Length - 1);

                int enterIndex = workingString.IndexOf('\n');

                if (enterIndex != -1)
                {
                    // Text after a newline is put back in front of the remaining text, so it
                    // begins a new line.
                    text = workingString.Substring(enterIndex + 1) + text;
                    workingString = workingString.Substring(0, enterIndex);
                }

                retval.Add(workingString);
            }

            return retval;
        }

        /// <summary>
        /// returns modulo with sign positive always. nonpositive divisor results in undefined.
        /// </summary>
        public static int positiveMod(int value, int divisor)
        {
            // C# % keeps the sign of the value; for example -1 mod 4 gives 3 here instead of -1.
            return value >= 0 ? value % divisor : (value % divisor + divisor) % divisor;
        }

        /// <summary>
        /// helper function - returns position at which inner should be to be centered in outer
        /// </summary>
        public static Vector2 positionCenterIn(this Vector2 outer, Vector2 inner)
        {
            return (outer - inner) / 2.0f;
        }
    }
}
