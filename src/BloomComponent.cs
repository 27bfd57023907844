/*
 * Adds a glow to each frame by post-processing whatever the back buffer holds when Draw runs. Draw
 * first copies that image into sceneTexture. drawPass then runs three shader passes in turn:
 * extracting the bright parts, blurring horizontally, and blurring vertically. These passes use
 * two half-size render targets that alternate as source and destination. A last pass draws the
 * blurred glow stretched over the back buffer, combined with the saved frame. LoadContent must run
 * before the first Draw, and Settings must hold a value by then. setBlurParameters fills the blur
 * shader's weights and offsets just before each blur pass.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Snakes
{
    /// <summary>
    /// Post-process drawn after the gameplay: the bright parts of the frame are extracted, blurred
    /// horizontally then vertically at half size, and added back over the frame.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        /// <summary>
        /// Read-only values that Draw reads every frame; to change the look, assign a new instance
        /// through Settings.
        /// </summary>
        public class BloomSettings
        {
            public readonly string Name;
            public readonly float BloomThreshold;
            public readonly float BlurAmount;
            public readonly float BloomIntensity;
            public readonly float BaseIntensity;
            public readonly float BloomSaturation;
            public readonly float BaseSaturation;

            public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
            {
                Name = name;
                BloomThreshold = bloomThreshold;
                BlurAmount = blurAmount;
                BloomIntensity = bloomIntensity;
                BaseIntensity = baseIntensity;
                BloomSaturation = bloomSaturation;
                BaseSaturation = baseSaturation;
            }
        }

        /// <summary>
        /// Odd count, so the taps sit symmetrically around the centre texel, at offsets -7 through
        /// 7.
        /// </summary>
        const int blurSamples = 15;

        BloomSettings settings;
        SpriteBatch spriteBatch;
        Effect bloomExtractEffect;
        Effect gaussianBlurEffect;
        Effect bloomCombineEffect;
        /// <summary>
        /// Full-size copy of the frame, kept for the combine pass as BaseTexture.
        /// </summary>
        ResolveTexture2D sceneTexture;
        /// <summary>
        /// The two half-size targets ping-pong: extract into 1, blur 1 into 2, then blur 2 back
        /// into 1.
        /// </summary>
        RenderTarget2D halfTarget1;
        RenderTarget2D halfTarget2;

        public BloomComponent(Game game)
            : base(game)
        {
        }

        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            bloomExtractEffect = Game.Content.Load<Effect>("Effects/BloomExtract");
            gaussianBlurEffect = Game.Content.Load<Effect>("Effects/GaussianBlur");
            bloomCombineEffect = Game.Content.Load<Effect>("Effects/BloomCombine");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // Sizes come from the back buffer at load time, with integer halving: an 800x600
            // buffer gives 400x300 targets, and 801 wide gives 400.
            sceneTexture = new ResolveTexture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Color);
            halfTarget1 = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, 1, SurfaceFormat.Color);
            halfTarget2 = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, 1, SurfaceFormat.Color);
        }

        public override void Draw(GameTime gameTime)
        {
            // Must come first, while the back buffer still holds the finished frame and before any
            // render target is set.
            GraphicsDevice.ResolveBackBuffer(sceneTexture);

            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);
            // Drawing the full-size scene into the half-size rectangle downsamples it as it
            // extracts.
            drawPass(sceneTexture, halfTarget1, bloomExtractEffect);

            // One step is one texel of the half-size target; at 400 wide, dx = 1/400 = 0.0025.
            setBlurParameters(1.0f / halfTarget1.GetTexture().Width, 0);
            drawPass(halfTarget1.GetTexture(), halfTarget2, gaussianBlurEffect);

            setBlurParameters(0, 1.0f / halfTarget1.GetTexture().Height);
            // Overwrites the extract result in halfTarget1, which the horizontal pass has already
            // consumed.
            drawPass(halfTarget2.GetTexture(), halfTarget1, gaussianBlurEffect);

            bloomCombineEffect.Parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            bloomCombineEffect.Parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            bloomCombineEffect.Parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            bloomCombineEffect.Parameters["BaseSaturation"].SetValue(settings.BaseSaturation);
            bloomCombineEffect.Parameters["BaseTexture"].SetValue(sceneTexture);
            // A null target makes drawPass draw on the back buffer, stretching the half-size glow
            // to full size.
            drawPass(halfTarget1.GetTexture(), null, bloomCombineEffect);
        }

        /// <summary>
        /// Draws the texture over the whole target (the back buffer when null) through the effect.
        /// </summary>
        private void drawPass(Texture2D texture, RenderTarget2D target, Effect effect)
        {
            // The target is set before the size is read, so the quad always covers exactly the
            // surface being drawn.
            GraphicsDevice.SetRenderTarget(0, target);
            int width = target == null ? GraphicsDevice.PresentationParameters.BackBufferWidth : target.GetTexture().Width;
            int height = target == null ? GraphicsDevice.PresentationParameters.BackBufferHeight : target.GetTexture().Height;

            // No blending, so the output replaces the target instead of mixing with it. Immediate
            // sorting draws the sprite inside the effect pass begun next, so the custom shader
            // applies to it.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();
            // Only the first pass of the current technique is used.
            effect.CurrentTechnique.Passes[0].Begin();
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        /// <summary>
        /// Gaussian weights over blurSamples taps one texel apart along (dx, dy), summing to one.
        /// </summary>
        private void setBlurParameters(float dx, float dy)
        {
            float[] weights = new float[blurSamples];
            Vector2[] offsets = new Vector2[blurSamples];
            float total = 0;
            for (int i = 0; i < blurSamples; i++)
            {
                int tap = i - blurSamples / 2;
                // A Gaussian with standard deviation BlurAmount. For BlurAmount 2: tap 0 gives 1,
                // tap 2 gives exp(-4/8) ≈ 0.607, and tap 7 gives exp(-49/8) ≈ 0.002.
                weights[i] = (float)Math.Exp(-(tap * tap) / (2 * settings.BlurAmount * settings.BlurAmount));
                // The offset scales the one-texel step by the tap index, so with dx = 0.0025, tap
                // -7 samples at -0.0175.
                offsets[i] = new Vector2(dx, dy) * tap;
                total += weights[i];
            }
            for (int i = 0; i < blurSamples; i++)
            {
                // Dividing by the sum makes the weights total one, so blurring keeps overall
                // brightness unchanged.
                weights[i] /= total;
            }
            gaussianBlurEffect.Parameters["SampleWeights"].SetValue(weights);
            gaussianBlurEffect.Parameters["SampleOffsets"].SetValue(offsets);
        }
    }
}
