// Stand-in for the XNA Game Studio 3.1 framework: the graphics types the game calls. The device
// keeps the states it is given and draws nothing; SpriteBatch records what it draws as screen
// text (strings, and [name] for each loaded texture), which Game prints after each frame.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Most graphics calls only record their arguments: device and sampler states live in plain
    /// properties, and Clear, ResolveBackBuffer, effect passes and ModelMesh.Draw have no effect.
    /// Visible output goes through SpriteBatch. Begin must come before each Draw, DrawString and
    /// End, and every draw checks this order. An item reaches Screen only while no render target is
    /// set. Screen.endFrame swaps out the frame's list under the same lock that add takes.
    /// CopyAbsoluteBoneTransformsTo multiplies each bone's transform by its parent's result, so
    /// every parent must come before its children in Bones.
    /// </summary>
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None, FlipHorizontally, FlipVertically }
    public enum SurfaceFormat { Color, Bgr32 }
    public enum TextureAddressMode { Wrap, Mirror, Clamp }
    public enum TextureFilter { None, Point, Linear, Anisotropic }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum CompareFunction { Always, Never, Less, LessEqual, Equal, GreaterEqual, Greater, NotEqual }
    public enum Blend { Zero, One, SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add, Subtract }
    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum MultiSampleType { None, FourSamples }
    public enum PrimitiveType { PointList, LineList, TriangleList }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Color, TextureCoordinate, Normal, PointSize }

    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private byte r, g, b, a;

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = ToByte(r); this.g = ToByte(g); this.b = ToByte(b); this.a = ToByte(a); }
        public Color(Vector3 v) : this(v.X, v.Y, v.Z, 1f) { }
        public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }
        public Color(Color rgb, byte a) { r = rgb.r; g = rgb.g; b = rgb.b; this.a = a; }
        public Color(Color rgb, float a) { r = rgb.r; g = rgb.g; b = rgb.b; this.a = ToByte(a); }

        private static byte ToByte(float value) { return (byte)Math.Round(MathHelper.Clamp(value, 0, 1) * 255); }

        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }
        public byte A { get { return a; } set { a = value; } }

        public Vector3 ToVector3() { return new Vector3(r / 255f, g / 255f, b / 255f); }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color DarkRed { get { return new Color(139, 0, 0); } }
        public static Color Brown { get { return new Color(165, 42, 42); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
        public static Color Lime { get { return new Color(0, 255, 0); } }

        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public bool Equals(Color other) { return this == other; }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return r | (g << 8) | (b << 16) | (a << 24); }
    }

    public abstract class GraphicsResource : IDisposable
    {
        public string Name { get; set; }
        public virtual void Dispose() { }
    }

    public class RenderState
    {
        public bool MultiSampleAntiAlias { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public CompareFunction DepthBufferFunction { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public CullMode CullMode { get; set; }
        public bool PointSpriteEnable { get; set; }
        public float PointSizeMax { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
        public int MaxAnisotropy { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] states = { new SamplerState(), new SamplerState(), new SamplerState(), new SamplerState() };
        public SamplerState this[int index] { get { return states[index]; } }
    }

    [Serializable]
    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }

        /// <summary>The whole viewport: on a PC screen every pixel is safe.</summary>
        public Rectangle TitleSafeArea { get { return new Rectangle(X, Y, Width, Height); } }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public class GraphicsDevice : IDisposable
    {
        private readonly RenderState renderState = new RenderState();
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
        private readonly PresentationParameters presentationParameters = new PresentationParameters();

        public RenderState RenderState { get { return renderState; } }
        public SamplerStateCollection SamplerStates { get { return samplerStates; } }
        public PresentationParameters PresentationParameters { get { return presentationParameters; } }
        public Viewport Viewport { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        internal RenderTarget2D RenderTarget { get; private set; }

        /// <summary>
        /// Both Clear overloads ignore their arguments and leave everything unchanged, while XNA
        /// fills the render target with the colour.
        /// </summary>
        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }

        /// <summary>
        /// Only vertexOffset is checked. primitiveType and primitiveCount are ignored, and no
        /// vertex is read.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            if (vertexOffset < 0 || vertexOffset > vertexData.Length)
            {
                throw new ArgumentOutOfRangeException("vertexOffset");
            }
        }

        /// <summary>
        /// This method has an empty body, while XNA copies the back buffer into resolveTarget. A
        /// ResolveTexture2D here never holds a picture.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }

        /// <summary>
        /// renderTargetIndex is ignored and one target serves all indices, while XNA keeps a target
        /// for each index. Passing null sends SpriteBatch output back to Screen, because drawn
        /// checks RenderTarget.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            RenderTarget = renderTarget;
        }

        public void Dispose() { }
    }

    public class Texture : GraphicsResource
    {
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly int height;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }
    }

    public class ResolveTexture2D : Texture2D
    {
        /// <summary>
        /// numberLevels and format are ignored, and only the size is kept.
        /// </summary>
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public class RenderTarget2D : GraphicsResource
    {
        private readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(graphicsDevice, width, height);
        }

        /// <summary>
        /// GetTexture returns the same blank texture every time. Drawing into the target records
        /// nothing, while XNA's texture holds what was drawn.
        /// </summary>
        public Texture2D GetTexture() { return texture; }
    }

    public class SpriteFont
    {
        private readonly float advance;
        private readonly int lineSpacing;
        private readonly string characters;

        internal SpriteFont(float advance, int lineSpacing, string characters)
        {
            this.advance = advance;
            this.lineSpacing = lineSpacing;
            this.characters = characters;
        }

        public IList<char> Characters { get { return characters.ToCharArray(); } }

        /// <summary>Fixed advance for each character; a character the font lacks is an error, as in XNA.</summary>
        public Vector2 MeasureString(string text)
        {
            // With advance 10 and lineSpacing 20, "ab\r\ncde" skips '\r' and counts 2, then 3
            // characters on two lines, so it measures 30 by 40. XNA instead adds up each glyph's
            // own width and the font's spacing.
            int longest = 0, current = 0, lines = 1;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    lines++;
                    current = 0;
                    continue;
                }
                if (c == '\r')
                {
                    continue;
                }
                if (characters.IndexOf(c) < 0)
                {
                    throw new ArgumentException("The font does not hold the character '" + c + "'.", "text");
                }
                current++;
                longest = Math.Max(longest, current);
            }
            return new Vector2(longest * advance, lines * lineSpacing);
        }
    }

    public class SpriteBatch : GraphicsResource
    {
        private readonly GraphicsDevice graphicsDevice;
        private bool begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get { return graphicsDevice; } }

        public void Begin() { Begin(SpriteBlendMode.AlphaBlend); }
        public void Begin(SpriteBlendMode blendMode) { Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None); }

        /// <summary>
        /// blendMode, sortMode and stateMode are ignored. Only the Begin/End pairing is enforced,
        /// as XNA also enforces it.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (begun)
            {
                throw new InvalidOperationException("Begin cannot be called again until End has been called.");
            }
            begun = true;
        }

        public void End()
        {
            if (!begun)
            {
                throw new InvalidOperationException("Begin must be called before End.");
            }
            begun = false;
        }

        private void drawn(string item)
        {
            if (!begun)
            {
                throw new InvalidOperationException("Begin must be called before drawing.");
            }
            // Only what reaches the screen is shown: a batch drawn into a render target is not.
            if (item != null && graphicsDevice.RenderTarget == null)
            {
                Screen.add(item);
            }
        }

        private void drawTexture(Texture2D texture)
        {
            if (texture == null)
            {
                throw new ArgumentNullException("texture");
            }
            // A texture with no Name passes the checks but adds nothing to Screen.
            drawn(texture.Name == null ? null : "[" + texture.Name + "]");
        }

        private void drawString(SpriteFont spriteFont, string text)
        {
            if (spriteFont == null)
            {
                throw new ArgumentNullException("spriteFont");
            }
            spriteFont.MeasureString(text);
            drawn(text);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { drawTexture(texture); }
        public void Draw(Texture2D texture, Vector2 position, Color color) { drawTexture(texture); }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { drawTexture(texture); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { drawTexture(texture); }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
                         float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            drawTexture(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
                         float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            drawTexture(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
                         float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            drawTexture(texture);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { drawString(spriteFont, text); }
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { drawString(spriteFont, text.ToString()); }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
                               float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            drawString(spriteFont, text);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color,
                               float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            drawString(spriteFont, text);
        }
    }

    /// <summary>What SpriteBatch drew in the current frame, in drawing order.</summary>
    public static class Screen
    {
        private static List<string> frame = new List<string>();
        private static List<string> lastPrinted;

        internal static void add(string item)
        {
            lock (frame)
            {
                frame.Add(item);
            }
        }

        /// <summary>The items drawn in the frame that ended last.</summary>
        public static IList<string> LastFrame { get; private set; } = new List<string>();

        /// <summary>Ends a frame: returns its text when it differs from the last frame printed, else null.</summary>
        internal static string endFrame(int frameNumber)
        {
            List<string> items;
            lock (frame)
            {
                items = frame;
                frame = new List<string>();
            }
            LastFrame = items;
            if (lastPrinted != null && lastPrinted.Count == items.Count && System.Linq.Enumerable.SequenceEqual(lastPrinted, items))
            {
                return null;
            }
            lastPrinted = items;
            StringBuilder text = new StringBuilder();
            text.Append("--- frame ").Append(frameNumber).Append(" ---\n");
            foreach (string item in items)
            {
                text.Append(item).Append('\n');
            }
            return text.ToString();
        }
    }

    public class EffectParameter
    {
        private readonly string name;
        private object value;

        internal EffectParameter(string name) { this.name = name; }

        public string Name { get { return name; } }

        public void SetValue(bool value) { this.value = value; }
        public void SetValue(int value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(float[] value) { this.value = value; }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector2[] value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Vector4[] value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Matrix[] value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }

        public int GetValueInt32() { return value is int ? (int)value : 0; }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal void add(string name) { parameters[name] = new EffectParameter(name); }

        /// <summary>Null for a name the effect does not declare, as in XNA.</summary>
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                parameters.TryGetValue(name, out parameter);
                return parameter;
            }
        }
    }

    public class EffectPass
    {
        /// <summary>
        /// Pass Begin and End have empty bodies, while XNA applies the pass's states to the device.
        /// </summary>
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection : List<EffectPass>
    {
    }

    public class EffectTechnique
    {
        private readonly string name;
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique(string name, int passCount)
        {
            this.name = name;
            for (int i = 0; i < passCount; i++)
            {
                passes.Add(new EffectPass());
            }
        }

        public string Name { get { return name; } }
        public EffectPassCollection Passes { get { return passes; } }
    }

    public class EffectTechniqueCollection
    {
        private readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        internal void add(EffectTechnique technique) { techniques.Add(technique); }
        internal int Count { get { return techniques.Count; } }
        internal EffectTechnique this[int index] { get { return techniques[index]; } }

        /// <summary>Null for a name the effect does not declare, as in XNA.</summary>
        public EffectTechnique this[string name] { get { return techniques.Find(t => t.Name == name); } }
    }

    public class Effect : GraphicsResource
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection techniques = new EffectTechniqueCollection();
        private bool begun;

        internal Effect() { }

        public EffectParameterCollection Parameters { get { return parameters; } }
        public EffectTechniqueCollection Techniques { get { return techniques; } }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
            if (begun)
            {
                throw new InvalidOperationException("Effect.Begin called twice without End.");
            }
            begun = true;
        }

        public void End() { begun = false; }
        /// <summary>
        /// This method has an empty body, while XNA sends parameter changes made inside a pass to
        /// the device.
        /// </summary>
        public void CommitChanges() { }
    }

    public class BasicEffect : Effect
    {
        public Texture2D Texture { get; set; }
    }

    [Serializable]
    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod,
                             VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            this.elements = (VertexElement[])elements.Clone();
        }

    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }

    /// <summary>Vertex or index data kept as bytes, read back with GetData.</summary>
    public abstract class DataBuffer : GraphicsResource
    {
        private readonly byte[] data;

        internal DataBuffer(byte[] data) { this.data = data; }

        public int SizeInBytes { get { return data.Length; } }

        public void GetData<T>(T[] target) where T : struct
        {
            Span<T> source = MemoryMarshal.Cast<byte, T>(new Span<byte>(data));
            source.Slice(0, Math.Min(source.Length, target.Length)).CopyTo(target);
        }
    }

    public class VertexBuffer : DataBuffer
    {
        internal VertexBuffer(byte[] data) : base(data) { }
    }

    public class IndexBuffer : DataBuffer
    {
        internal IndexBuffer(byte[] data) : base(data) { }

        /// <summary>
        /// The index size is always reported as sixteen bits, which matches the short indices that
        /// ModelMesh stores. XNA reports the size the buffer was created with.
        /// </summary>
        public IndexElementSize IndexElementSize { get { return IndexElementSize.SixteenBits; } }
    }

    public class ModelBone
    {
        private readonly string name;
        private readonly int index;
        private readonly ModelBone parent;

        internal ModelBone(string name, int index, ModelBone parent, Matrix transform)
        {
            this.name = name;
            this.index = index;
            this.parent = parent;
            Transform = transform;
        }

        public string Name { get { return name; } }
        public int Index { get { return index; } }
        public ModelBone Parent { get { return parent; } }
        public Matrix Transform { get; set; }
    }

    public class ModelBoneCollection : List<ModelBone>
    {
        public ModelBone this[string name]
        {
            get
            {
                ModelBone bone;
                if (!TryGetValue(name, out bone))
                {
                    throw new KeyNotFoundException("The model has no bone named " + name + ".");
                }
                return bone;
            }
        }

        public bool TryGetValue(string boneName, out ModelBone value)
        {
            value = Find(b => b.Name == boneName);
            return value != null;
        }
    }

    public class ModelMeshPart
    {
        private readonly ModelMesh mesh;
        private Effect effect;

        internal ModelMeshPart(ModelMesh mesh, Effect effect)
        {
            this.mesh = mesh;
            this.effect = effect;
        }

        public object Tag { get; set; }

        /// <summary>Setting a part's effect changes the mesh's Effects as well.</summary>
        public Effect Effect
        {
            get { return effect; }
            set
            {
                mesh.Effects.Remove(effect);
                effect = value;
                if (!mesh.Effects.Contains(value))
                {
                    mesh.Effects.Add(value);
                }
            }
        }
    }

    public class ModelMesh
    {
        private readonly string name;
        private readonly ModelBone parentBone;
        private readonly VertexBuffer vertexBuffer;
        private readonly IndexBuffer indexBuffer;
        private readonly List<ModelMeshPart> meshParts = new List<ModelMeshPart>();
        private readonly List<Effect> effects = new List<Effect>();

        internal ModelMesh(ModelBone parentBone, float[] vertices, short[] indices)
        {
            name = parentBone.Name;
            this.parentBone = parentBone;
            byte[] vertexBytes = new byte[vertices.Length * 4];
            Buffer.BlockCopy(vertices, 0, vertexBytes, 0, vertexBytes.Length);
            byte[] indexBytes = new byte[indices.Length * 2];
            Buffer.BlockCopy(indices, 0, indexBytes, 0, indexBytes.Length);
            vertexBuffer = new VertexBuffer(vertexBytes);
            indexBuffer = new IndexBuffer(indexBytes);
            BasicEffect effect = new BasicEffect();
            effects.Add(effect);
            meshParts.Add(new ModelMeshPart(this, effect));
        }

        public string Name { get { return name; } }
        public ModelBone ParentBone { get { return parentBone; } }
        public VertexBuffer VertexBuffer { get { return vertexBuffer; } }
        public IndexBuffer IndexBuffer { get { return indexBuffer; } }
        public List<ModelMeshPart> MeshParts { get { return meshParts; } }
        public List<Effect> Effects { get { return effects; } }

        /// <summary>
        /// Draw only checks that each part has an effect and draws nothing, while XNA draws every
        /// part with its effect.
        /// </summary>
        public void Draw()
        {
            foreach (ModelMeshPart part in meshParts)
            {
                if (part.Effect == null)
                {
                    throw new InvalidOperationException("A mesh part of " + name + " has no effect.");
                }
            }
        }
    }

    public class Model
    {
        private readonly ModelBoneCollection bones = new ModelBoneCollection();
        private readonly List<ModelMesh> meshes = new List<ModelMesh>();

        internal Model() { }

        public ModelBoneCollection Bones { get { return bones; } }
        public List<ModelMesh> Meshes { get { return meshes; } }
        public object Tag { get; set; }

        public void CopyBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < bones.Count; i++)
            {
                destinationBoneTransforms[i] = bones[i].Transform;
            }
        }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < bones.Count; i++)
            {
                ModelBone bone = bones[i];
                destinationBoneTransforms[i] = bone.Parent == null ? bone.Transform : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }
}
