/*
 * Declares an empty internal DrawTools class with no members.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    class DrawTools
    {
    }
}
