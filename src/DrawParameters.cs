/*
 * Groups the render settings for one draw call: culling, depth test, lighting, view and projection
 * matrices, light colours, blending mode, alpha, timing and the current player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    /// <summary>
    /// Being a struct, each method receiving it works on its own copy, so changes made there, such
    /// as the cull override in MotionSwingComponent.draw, never reach the caller.
    /// </summary>
    public struct DrawParameters
    {
        public enum TransparencyMode
        {
            Solid, Blend, Additive
        }

        public CullMode cullMode;
        public CompareFunction depthTestFunction;
        public Vector2 cameraMovementVector;

        public bool lightningEnabled;
        public Matrix projectionMatrix;
        public Matrix viewMatrix;
        public Vector3 ambientColor;
        public Vector3 diffuseColor;
        public Vector3 specularColor;
        public Vector3 lightDirection;

        public GameTime gameTime;
        public TransparencyMode transparencyMode;

        public float alpha;
        public int currentPlayer;
    }
}
