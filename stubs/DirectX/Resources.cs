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

    public abstract class BaseTexture
    {
    }

    // Only the top level is kept, whatever numLevels asks for.
    public class Texture : BaseTexture
    {
        private Surface surface;

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            if (width < 1 || height < 1)
                throw new DirectXException("Invalid texture size", (int)ResultCode.InvalidCall);
            surface = new Surface(width, height, format, usage, pool, MultiSampleType.None);
        }
        public Surface GetSurfaceLevel(int level) { return surface; }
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
        }

        public void BeginScene(Surface surface, Viewport viewport)
        {
            oldTarget = device.GetRenderTarget(0);
            oldViewport = device.Viewport;
            device.SetRenderTarget(0, surface);
            device.Viewport = viewport;
        }

        public void EndScene(Filter mipFilter)
        {
            device.SetRenderTarget(0, oldTarget);
            device.Viewport = oldViewport;
        }

        public void Dispose() { }
    }

    // Lock gives a copy of the data as an array of the element type and length the buffer was
    // made with; Unlock keeps what was written into it.
    public abstract class GraphicsBuffer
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
    }

    public class VertexBuffer : GraphicsBuffer
    {
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
            : base(typeVertexType, numVerts) { }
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
            public float X, Y, Z, Rhw;
            public int Color;
            public TransformedColored(float xvalue, float yvalue, float zvalue, float rhwvalue, int c)
            {
                X = xvalue; Y = yvalue; Z = zvalue; Rhw = rhwvalue; Color = c;
            }
        }

        public struct TransformedColoredTextured
        {
            public float X, Y, Z, Rhw;
            public int Color;
            public float Tu, Tv;
            public TransformedColoredTextured(float xvalue, float yvalue, float zvalue, float rhwvalue, int c, float u, float v)
            {
                X = xvalue; Y = yvalue; Z = zvalue; Rhw = rhwvalue; Color = c; Tu = u; Tv = v;
            }
        }
    }

    // Draws nothing.
    public class Font
    {
        public Font(Device device, System.Drawing.Font font) { Description = font; }
        public System.Drawing.Font Description { get; private set; }
        public void Dispose() { }

        // sprite stands for a D3DX sprite; the project passes null.
        public int DrawText(object sprite, string text, Point pos, Color color)
        {
            return Description.Height;
        }
    }
}
