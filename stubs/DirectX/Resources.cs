// A stand-in for Managed DirectX, no rasterising: textures, surfaces, render-to-surface, vertex
// and index buffers, vertex layouts and the text font. They keep their sizes, formats and data;
// no pixel is drawn.
using System;
using System.Drawing;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
    public struct SurfaceDescription
    {
        public Format Format;
        public ResourceType Type;
        public Usage Usage;
        public Pool Pool;
        public MultiSampleType MultiSampleType;
        public int Width, Height;
        public override string ToString()
        {
            return Width + "x" + Height + " " + Format + " " + Type + " usage " + Usage + " pool " + Pool + " multisample " + MultiSampleType + "\r\n";
        }
    }

    public class Surface : IDisposable
    {
        public Surface(int width, int height, Format format, Usage usage, Pool pool, MultiSampleType multiSample)
        {
            Description = new SurfaceDescription
            {
                Width = width, Height = height, Format = format, Type = ResourceType.Surface,
                Usage = usage, Pool = pool, MultiSampleType = multiSample
            };
        }
        public SurfaceDescription Description { get; private set; }
        // The colour of the last Clear while this surface was the render target.
        public Color LastClearColor { get; internal set; } = Color.Black;
        public void Dispose() { }
    }

    public abstract class BaseTexture : IDisposable
    {
        public bool Disposed { get; private set; }
        public void Dispose() { Disposed = true; }
    }

    public class Texture : BaseTexture
    {
        private Surface[] levels;

        // numLevels 0 makes the whole mip chain down to 1x1.
        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            if (width < 1 || height < 1)
                throw new DirectXException("Invalid texture size", (int)ResultCode.InvalidCall);
            int n = 1;
            while (numLevels == 0 && (width >> n > 0 || height >> n > 0)) n++;
            levels = new Surface[numLevels == 0 ? n : numLevels];
            for (int i = 0; i < levels.Length; i++)
                levels[i] = new Surface(Math.Max(1, width >> i), Math.Max(1, height >> i), format, usage, pool, MultiSampleType.None);
        }
        public int LevelCount { get { return levels.Length; } }
        public Surface GetSurfaceLevel(int level) { return levels[level]; }
        public SurfaceDescription GetLevelDescription(int level) { return levels[level].Description; }
    }

    public static class TextureLoader
    {
        // The image is decoded only to learn its size; a stream holding no image throws.
        public static Texture FromStream(Device device, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            using (Image image = Image.FromStream(stream))
                return new Texture(device, image.Width, image.Height, 0, Usage.None, Format.A8R8G8B8, Pool.Managed);
        }
    }

    // BeginScene makes the surface the device's target with the given viewport; EndScene puts
    // back the target and viewport from before.
    public class RenderToSurface : IDisposable
    {
        private Device device;
        private Surface oldTarget;
        private Viewport oldViewport;

        public RenderToSurface(Device device, int width, int height, Format format, bool depthStencil, DepthFormat depthStencilFormat)
        {
            this.device = device;
            Description = new SurfaceDescription { Width = width, Height = height, Format = format, Usage = Usage.RenderTarget };
            DepthStencil = depthStencil;
            DepthStencilFormat = depthStencilFormat;
        }
        public SurfaceDescription Description { get; private set; }
        public bool DepthStencil { get; private set; }
        public DepthFormat DepthStencilFormat { get; private set; }
        public bool InScene { get; private set; }

        public void BeginScene(Surface surface, Viewport viewport)
        {
            oldTarget = device.GetRenderTarget(0);
            oldViewport = device.Viewport;
            device.SetRenderTarget(0, surface);
            device.Viewport = viewport;
            InScene = true;
        }

        public void EndScene(Filter mipFilter)
        {
            if (!InScene)
                return;
            device.SetRenderTarget(0, oldTarget);
            device.Viewport = oldViewport;
            InScene = false;
        }

        public void Dispose() { }
    }

    // Lock gives a copy of the data as an array of the element type and length the buffer was
    // made with; Unlock keeps what was written into it.
    public abstract class GraphicsBuffer : IDisposable
    {
        private Array locked;
        protected GraphicsBuffer(Type elementType, int count) { Data = Array.CreateInstance(elementType, count); }
        public Array Data { get; private set; }
        public Array Lock(int offsetToLock, LockFlags flags)
        {
            locked = (Array)Data.Clone();
            return locked;
        }
        public void Unlock()
        {
            if (locked != null)
                Data = locked;
            locked = null;
        }
        public void Dispose() { }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
            : base(typeVertexType, numVerts)
        {
            VertexFormat = vertexFormat;
        }
        public VertexFormats VertexFormat { get; private set; }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
            : base(typeIndexType, numberIndices) { }
    }

    public static class CustomVertex
    {
        public struct PositionNormalTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
            public Vector3 Position, Normal;
            public float Tu, Tv;
        }

        public struct TransformedColored
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse;
            public float X, Y, Z, Rhw;
            public int Color;
            public TransformedColored(float xvalue, float yvalue, float zvalue, float rhwvalue, int c)
            {
                X = xvalue; Y = yvalue; Z = zvalue; Rhw = rhwvalue; Color = c;
            }
        }

        public struct TransformedColoredTextured
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
            public float X, Y, Z, Rhw;
            public int Color;
            public float Tu, Tv;
            public TransformedColoredTextured(float xvalue, float yvalue, float zvalue, float rhwvalue, int c, float u, float v)
            {
                X = xvalue; Y = yvalue; Z = zvalue; Rhw = rhwvalue; Color = c; Tu = u; Tv = v;
            }
        }
    }

    // Draws nothing; keeps the last text (and where and in which colour) for reading back.
    public class Font : IDisposable
    {
        public Font(Device device, System.Drawing.Font font) { Description = font; }
        public System.Drawing.Font Description { get; private set; }
        public string LastText { get; private set; }
        public Point LastPosition { get; private set; }
        public Color LastColor { get; private set; }

        // sprite stands for a D3DX sprite; the project passes null.
        public int DrawText(object sprite, string text, Point pos, Color color)
        {
            LastText = text;
            LastPosition = pos;
            LastColor = color;
            return Description.Height;
        }
        public void Dispose() { }
    }
}
