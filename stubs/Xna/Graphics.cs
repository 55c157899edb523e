// Stand-in for XNA Framework 3.1: the graphics device and its resources. The back buffer is
// real: Clear fills it, SpriteBatch copies textures onto it, and the window shows it. The 3D
// renderer is not rebuilt: buffers, declarations, render states and effects keep what they are
// given, and drawing primitives or meshes draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        private readonly int[] pixels;
        private readonly Bitmap backBuffer;

        internal GraphicsDevice(int width, int height)
        {
            Viewport = new Viewport { Width = width, Height = height };
            pixels = new int[width * height];
            backBuffer = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            RenderState = new RenderState();
            Vertices = new VertexStreamCollection();
        }

        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }

        public void Clear(Color color)
        {
            // Only the color pixels are filled; XNA's Clear(Color) also clears the depth and
            // stencil buffers.
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = color.ToArgb();
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        /// <summary>
        /// Copies a texture's 32-bit pixels onto the back buffer at (x, y), clipped to it.
        /// </summary>
        internal void Copy(Texture2D texture, int x, int y)
        {
            int width = Viewport.Width;
            int left = Math.Max(0, x);
            int right = Math.Min(width, x + texture.Width);
            if (left >= right)
                return;
            for (int row = Math.Max(0, y); row < Math.Min(Viewport.Height, y + texture.Height); row++)
            {
                int source = ((row - y) * texture.Width + (left - x)) * 4;
                Buffer.BlockCopy(texture.Data, source, pixels, (row * width + left) * 4, (right - left) * 4);
            }
        }

        /// <summary>
        /// The back buffer as a bitmap, for the window to show.
        /// </summary>
        internal Bitmap Present()
        {
            BitmapData data = backBuffer.LockBits(new System.Drawing.Rectangle(0, 0, backBuffer.Width, backBuffer.Height), ImageLockMode.WriteOnly, backBuffer.PixelFormat);
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            backBuffer.UnlockBits(data);
            return backBuffer;
        }
    }

    public struct Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct Color
    {
        private readonly uint argb;

        private Color(byte r, byte g, byte b)
        {
            argb = 0xFF000000u | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }

        internal int ToArgb() { return (int)argb; }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
    }

    public enum TextureUsage { None }
    public enum SurfaceFormat { Color }
    public enum BufferUsage { WriteOnly }
    public enum PrimitiveType { TriangleList }
    public enum VertexElementFormat { Vector3, Vector4 }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal, TextureCoordinate }

    public class Texture2D : IDisposable
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            // The device, level count, usage and format are ignored, so every texture here is one
            // level of 32-bit pixels, with no mipmaps.
            Width = width;
            Height = height;
            Data = new byte[width * height * 4];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// The pixels, 4 bytes each (blue, green, red, alpha), row after row.
        /// </summary>
        internal byte[] Data { get; private set; }

        /// <summary>
        /// Releases the pixels.
        /// </summary>
        public void Dispose()
        {
            // After this, Data is null, so SetData or drawing the texture fails on the null array;
            // XNA marks the texture disposed instead.
            Data = null;
        }

        public void SetData<T>(T[] data) where T : struct
        {
            if (Buffer.ByteLength(data) != Data.Length)
                throw new InvalidOperationException("The data does not fit the texture.");
            Buffer.BlockCopy(data, 0, Data, 0, Data.Length);
        }

        internal static Texture2D FromFile(string path)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                Texture2D texture = new Texture2D(null, bitmap.Width, bitmap.Height, 1, TextureUsage.None, SurfaceFormat.Color);
                BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(data.Scan0, texture.Data, 0, texture.Data.Length);
                bitmap.UnlockBits(data);
                return texture;
            }
        }
    }

    public class SpriteBatch
    {
        private readonly GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        public void Begin() { }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            // The copy happens at once and the color is ignored, so there is no tint and no
            // blending: transparent pixels overwrite what is beneath them. With the default Begin,
            // XNA's SpriteBatch alpha-blends and multiplies by color. The position is also cut to
            // whole pixels.
            device.Copy(texture, (int)position.X, (int)position.Y);
        }

        public void End() { }
    }

    public class VertexBuffer
    {
        private Array data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage) { }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data = data;
        }
    }

    public class IndexBuffer
    {
        private Array data;

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage) { }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data = data;
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public short Offset { get; private set; }
        public VertexElementFormat VertexElementFormat { get; private set; }
        public VertexElementUsage VertexElementUsage { get; private set; }
        public byte UsageIndex { get; private set; }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            Elements = elements;
        }

        public VertexElement[] Elements { get; private set; }
    }

    public class VertexStream
    {
        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            // The offset and stride are dropped; only the buffer is kept.
            Source = vb;
        }

        public VertexBuffer Source { get; private set; }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream() };

        public VertexStream this[int index] { get { return streams[index]; } }
    }

    public class Effect
    {
        internal Effect()
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void End() { }
    }

    public class EffectParameter
    {
        public object Value { get; private set; }

        public void SetValue(object value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The effect's parameters by name; a name that the effect lacks gives null, as in XNA.
    /// </summary>
    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                parameters.TryGetValue(name, out parameter);
                return parameter;
            }
        }

        internal void Add(string name)
        {
            parameters[name] = new EffectParameter();
        }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new List<EffectPass>();
        }

        public string Name { get; private set; }
        public List<EffectPass> Passes { get; private set; }
    }

    public class EffectTechniqueCollection : List<EffectTechnique>
    {
        public EffectTechnique this[string name]
        {
            get { return Find(t => t.Name == name); }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class BasicEffect : Effect
    {
        public bool PreferPerPixelLighting { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public void EnableDefaultLighting() { }
    }

    /// <summary>
    /// A model whose mesh art is missing: it has no meshes and no bones, only its Tag.
    /// </summary>
    public class Model
    {
        internal Model(object tag)
        {
            Tag = tag;
            Meshes = new List<ModelMesh>();
            Bones = new List<ModelBone>();
        }

        public object Tag { get; set; }
        public List<ModelMesh> Meshes { get; private set; }
        public List<ModelBone> Bones { get; private set; }

        /// <summary>
        /// This leaves the array as it is; XNA fills it with each bone's transform combined with
        /// those of its parents.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms) { }
    }

    public class ModelMesh
    {
        public List<Effect> Effects { get; private set; }
        public ModelBone ParentBone { get; private set; }

        public void Draw() { }
    }

    public class ModelBone
    {
        public int Index { get; private set; }
    }
}
