/*
 * Drawing helpers: building textured quads and rendering them with one custom effect in 3D, and
 * placing text and textures with a SpriteBatch in 2D. The static lastRenderStateSetter records
 * which part of the game last set device state; drawTexturedMesh skips view, projection, blend
 * functions and sampler filters when it was itself last, so other drawing code must set the field
 * to its own value for the next call to set them again. loadContent must run before any drawing,
 * since it creates the vertex declaration and loads the effect and white textures.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Snakes
{
    public class RenderTools
    {
        public class TextBlock
        {
            public readonly List<string> lines = new List<string>();

            public TextBlock()
            {
                // Starts with one empty line so lines[0] can be assigned at once, as drawTextLine
                // does.
                this.lines.Add("");
            }

            public TextBlock(List<string> lines)
            {
                // Keeps the caller's list itself, so later changes to it show in the block.
                this.lines = lines;
            }
        }
       
        /// <summary>
        /// Pixel step between lines in drawTextLines, also used as the per-line height when
        /// centering a block.
        /// </summary>
        public const int textLineHeight = 25;

        static VertexDeclaration vertexDeclaration;
        static Effect defaultEffect;

        static Texture2D whiteSquare;
        static Texture2D whiteDisc;

        public enum RenderStateSetter
        {
            None, RenderTools, ParticleManager, DrawableObject, SpriteBatch
        }
        public static RenderStateSetter lastRenderStateSetter = RenderStateSetter.None;
        /// <summary>
        /// Becomes true after the first drawn mesh; the technique and identity world matrix are set
        /// only before that.
        /// </summary>
        private static bool isEffectSet = false;
        public static Texture2D WhiteSquare { get { return whiteSquare; } }
        public static Texture2D WhiteDisc { get { return whiteDisc; } }

        public static void loadContent()
        {           
            vertexDeclaration = new VertexDeclaration(SnakesGame.Get.GraphicsDevice, VertexPositionColorTexture.VertexElements);
            defaultEffect = SnakesGame.Get.Content.Load<Effect>("Effects/weapon_swing");
            whiteSquare = SnakesGame.Get.Content.Load<Texture2D>("Models/white_square");
            whiteDisc = SnakesGame.Get.Content.Load<Texture2D>("Models/white_disc");
        }
        /// <summary>
        /// One list reused by every createQuad call and overwritten each time, so a caller must
        /// copy the returned vertices before the next call.
        /// </summary>
        static List<VertexPositionColorTexture> vertices = new List<VertexPositionColorTexture>();
        public static List<VertexPositionColorTexture> createQuad(Vector3 position, float size, Matrix rotationMatrix, Vector2 textureOffset, Vector2 textureSize, Color color)
        {
            vertices.Clear();
            VertexPositionColorTexture vertex = new VertexPositionColorTexture();
            vertex.Color = color;

            // Corners are offsets of ±0.5 rotated and then scaled, so size is the full edge length
            // and position the centre; the texture rectangle starts at textureOffset and spans
            // textureSize, so offset (0.5, 0) with size (0.5, 1) maps the right half.
            vertex.Position = position + Vector3.Transform(new Vector3(-0.5f, 0.5f, 0f), rotationMatrix) * size;
            vertex.TextureCoordinate = new Vector2(0, 0) * textureSize + textureOffset;
            vertices.Add(vertex);
            vertex.Position = position + Vector3.Transform(new Vector3(0.5f, 0.5f, 0f), rotationMatrix) * size;
            vertex.TextureCoordinate = new Vector2(1, 0) * textureSize + textureOffset;
            vertices.Add(vertex);
            vertex.Position = position + Vector3.Transform(new Vector3(0.5f, -0.5f, 0f), rotationMatrix) * size;
            vertex.TextureCoordinate = new Vector2(1, 1) * textureSize + textureOffset;
            vertices.Add(vertex);

            // The second triangle reuses the top-left and bottom-right corners and winds the same
            // way as the first.
            vertex.Position = position + Vector3.Transform(new Vector3(-0.5f, -0.5f, 0f), rotationMatrix) * size;
            vertex.TextureCoordinate = new Vector2(0, 1) * textureSize + textureOffset;
            vertices.Add(vertex);
            vertex.Position = position + Vector3.Transform(new Vector3(-0.5f, 0.5f, 0f), rotationMatrix) * size;
            vertex.TextureCoordinate = new Vector2(0, 0) * textureSize + textureOffset;
            vertices.Add(vertex);
            vertex.Position = position + Vector3.Transform(new Vector3(0.5f, -0.5f, 0f), rotationMatrix) * size;
            vertex.TextureCoordinate = new Vector2(1, 1) * textureSize + textureOffset;
            vertices.Add(vertex);
            return vertices;
        }

        public static void drawTexturedMesh(DrawParameters drawParameters, VertexPositionColorTexture[] verticesArray, int numVertices, Texture2D texture)
        {
            // An empty mesh returns before any state changes, leaving lastRenderStateSetter as it
            // was.
            if (numVertices == 0) return;
            Effect e = defaultEffect;

            if (!isEffectSet)
            {
                e.CurrentTechnique = e.Techniques["Textured_2_0"];
                e.Parameters["xWorld"].SetValue(Matrix.Identity);
            }
            // View and projection are sent only when another setter ran last, so back-to-back
            // calls keep the matrices of the first of them.
            if (lastRenderStateSetter != RenderStateSetter.RenderTools)
            {
                e.Parameters["xView"].SetValue(drawParameters.viewMatrix);
                e.Parameters["xProjection"].SetValue(drawParameters.projectionMatrix);
            }
            e.Parameters["xTexture"].SetValue(texture);
            GraphicsDevice device = SnakesGame.Get.GraphicsDevice;

            RenderState renderState = device.RenderState;
            renderState.AlphaBlendEnable = true;
            // The restore at the end of each call turns these off again, so they are set on
            // every call. Depth is tested but not written, so the translucent quads do not hide
            // what is drawn behind them later.
            renderState.AlphaTestEnable = true;
            renderState.DepthBufferWriteEnable = false;
            if (lastRenderStateSetter != RenderStateSetter.RenderTools)
            {
                renderState.AlphaBlendOperation = BlendFunction.Add;
                renderState.SourceBlend = Blend.SourceAlpha;
                renderState.AlphaFunction = CompareFunction.Greater;
                renderState.ReferenceAlpha = 0;
                renderState.DepthBufferEnable = true;
            }
            renderState.CullMode = drawParameters.cullMode;
            renderState.DepthBufferFunction = drawParameters.depthTestFunction;
            
            // Blend mode gives standard alpha blending; any other mode adds the texel onto what is
            // already drawn.
            renderState.DestinationBlend = (drawParameters.transparencyMode == DrawParameters.TransparencyMode.Blend) ? Blend.InverseSourceAlpha : Blend.One;

            e.Begin();
            foreach (EffectPass pass in e.CurrentTechnique.Passes)
            {
                pass.Begin();
                if(lastRenderStateSetter != RenderStateSetter.RenderTools){
                    SnakesGame.Get.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;
                    SnakesGame.Get.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Anisotropic;
                    SnakesGame.Get.GraphicsDevice.SamplerStates[0].MipFilter = TextureFilter.Linear;
                    SnakesGame.Get.GraphicsDevice.SamplerStates[0].MaxAnisotropy = 16;
                }                
                e.CommitChanges();
                device.VertexDeclaration = vertexDeclaration;
                // The count passed is in triangles, three vertices each: one quad from createQuad
                // is 6 vertices, 2 triangles.
                device.DrawUserPrimitives(PrimitiveType.TriangleList, verticesArray, 0, numVertices / 3);
                pass.End();
            }
            e.End();


            // Turns depth writing back on, blending and alpha testing off, and culling back to
            // counter-clockwise faces for the draws that follow.
            device.RenderState.PointSpriteEnable = false;
            renderState.DepthBufferEnable = true;
            renderState.DepthBufferWriteEnable = true;
            renderState.AlphaBlendEnable = false;
            renderState.AlphaTestEnable = false;
            renderState.CullMode = CullMode.CullCounterClockwiseFace;

            isEffectSet = true;
            // Recorded last so the next call can skip the state it has just set.
            lastRenderStateSetter = RenderStateSetter.RenderTools;
        }//draw textured mesh

        static TextBlock singleLineTextBlock = new TextBlock();
        public static void drawTextLine(SpriteBatch spriteBatch, Vector2 position, Vector2 space, bool center, string oneLine, Color color, float fontSize)
        {
            // One shared block is reused, so its line is replaced on every call.
            singleLineTextBlock.lines[0] = oneLine;
            drawTextLines(spriteBatch, position, space, center, singleLineTextBlock, color, fontSize);
        }//drawTextLine

        public static void drawTextLines(SpriteBatch spriteBatch, Vector2 position, Vector2 space, bool center, TextBlock textBlock, Color color, float fontSize)
        {

            for (int i = 0; i < textBlock.lines.Count; ++i)
            {
                string line = textBlock.lines[i];
                Vector2 positionOffset = Vector2.Zero;
                if (center)
                {
                    // Centering scales the line width and the block height by fontSize: with space
                    // (800, 400), a 200-pixel line, one line and fontSize 2, the offset is
                    // ((800-400)/2, (400-50)/2) = (200, 175). Lines still step down by 25 unscaled
                    // pixels.
                    positionOffset = (space - new Vector2(GameUI.MainFont.MeasureString(line).X, textBlock.lines.Count * textLineHeight) * fontSize) / 2;
                }
                spriteBatch.DrawString(GameUI.MainFont, line, position + positionOffset + new Vector2(0, textLineHeight * i), color, 0, Vector2.Zero, fontSize, SpriteEffects.None, 0);
            }
        }//drawTextLines
        public static void drawText(SpriteBatch spriteBatch, string text, Vector2 position, float size, Color color)
        {
            spriteBatch.DrawString(GameUI.MainFont, text, position, color, 0, Vector2.Zero, size, SpriteEffects.None, 0);
        }
        public static void drawTexture2D(SpriteBatch spriteBatch, Texture2D texture, Vector2 position, Vector2 size, Color color)
        {
            // Position and size are truncated to whole pixels.
            spriteBatch.Draw(texture, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y), color);
        }

        public static Vector2 CurrentViewportSize
        {
            get
            {
                Viewport viewport = SnakesGame.Get.GraphicsDevice.Viewport;
                return new Vector2(viewport.Width, SnakesGame.Get.GraphicsDevice.Viewport.Height);
            }
        }//CurrentViewportSize

        public static Rectangle getSafeArea()
        {
            Viewport viewport = SnakesGame.Get.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            // Off the Xbox the area is inset by 128 and 72 pixels on each side: a 1280x720 area at
            // the origin becomes 1024x576 starting at (128, 72).
            if (!SnakesGame.IsXbox)
            {
                titleSafeArea = SnakesGame.Get.GraphicsDevice.Viewport.TitleSafeArea;
                titleSafeArea.X += 128;
                titleSafeArea.Y += 72;
                titleSafeArea.Width -= 256;
                titleSafeArea.Height -= 144;
            }
            return titleSafeArea;
        }//safeArea
    } 
}
