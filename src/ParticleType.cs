/*
 * Describes how one kind of particle is rendered. It defaults to alpha blending with a depth test
 * that always passes.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    public class ParticleType
    {
        public enum Mode
        {
            Blend,
            Additive
        }

        public Texture2D texture = null;
        public Effect effect = null;
        public string name;
        public Mode blendMode = Mode.Blend;
        public CompareFunction depthTestFunction = CompareFunction.Always;
    }
}
