/*
 * Extension helpers that convert between XNA vector types and produce random values. The random
 * helpers draw from SnakesGame.Random, not from the Random instance they extend.
 */
using System;
using Microsoft.Xna.Framework;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public static class Extensions
    {
        public static Vector3 v3(this Vector2 vector2)
        {
            return new Vector3(vector2.X, vector2.Y, 0);
        }
        /// <summary>
        /// Swaps the components and negates the new X, turning the vector a quarter turn. For
        /// example, (1, 2) becomes (-2, 1).
        /// </summary>
        public static Vector2 perpendicular(this Vector2 vector2)
        {
            return new Vector2(-vector2.Y, vector2.X);
        }
        public static Vector2 normalizedCopy(this Vector2 vector2)
        {
            // A zero vector cannot be normalized, so it trips the assert. Normalize works on a
            // local copy because Vector2 is a struct.
            Trace.Assert(vector2 != Vector2.Zero);
            var result = vector2;
            result.Normalize();
            return result;
        }
        /// <summary>
        /// Each component lies in [-0.5, 0.5), because NextDouble returns values in [0, 1).
        /// </summary>
        public static Vector2 randomHalfVector2(this Random random)
        {
            return new Vector2((float)SnakesGame.Random.NextDouble() - 0.5f, (float)SnakesGame.Random.NextDouble() - 0.5f);
        }
        public static Vector2 randomVector2(this Random random)
        {
            return new Vector2((float)SnakesGame.Random.NextDouble(), (float)SnakesGame.Random.NextDouble());
        }
        public static float randomFloat(this Random random)
        {
            return (float)SnakesGame.Random.NextDouble();
        }
        public static float randomHalfFloat(this Random random)
        {
            return (float)SnakesGame.Random.NextDouble() - 0.5f;
        }
        public static Vector3 toVector3(this Vector2 vector2)
        {
            return new Vector3(vector2.X, vector2.Y, 0.0f);
        }
        public static Vector2 toVector2(this Vector3 vector3)
        {
            return new Vector2(vector3.X, vector3.Y);
        }
        /// <summary>
        /// W is 0, so under a 4x4 transform the result is moved like a direction, not a point.
        /// </summary>
        public static Vector4 toVector4(this Vector3 vector)
        {
            return new Vector4(vector.X, vector.Y, vector.Z, 0.0f);
        }
    }
}
