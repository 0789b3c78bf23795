// A stand-in for Managed DirectX, no rasterising: the device keeps every state it is given so
// that it can be read back, counts draws, and Present paints the device window with the colour
// of the back buffer's last clear. Manager answers for one plain adapter.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public struct ColorValue
    {
        public float Red, Green, Blue, Alpha;
        public ColorValue(float r, float g, float b, float a) { Red = r; Green = g; Blue = b; Alpha = a; }
        // Components 0..255, as System.Drawing.Color has them.
        public ColorValue(int r, int g, int b) : this(r, g, b, 255) { }
        public ColorValue(int r, int g, int b, int a) : this(r / 255f, g / 255f, b / 255f, a / 255f) { }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public struct Material
    {
        public Color Ambient, Diffuse, Specular;
        public float SpecularSharpness;
    }

    // Defaults are those of Direct3D's default light.
    public class Light
    {
        public LightType Type = LightType.Directional;
        public Vector3 Position, Direction = new Vector3(0, 0, 1);
        public Color Diffuse = Color.White, Specular;
        public float Range, Falloff, Attenuation0, Attenuation1, Attenuation2, InnerConeAngle, OuterConeAngle;
        public bool Enabled;
        // The device reads its lights' values as they are, so there is nothing left to commit.
        public void Update() { }
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
    }

    // Defaults are Direct3D's.
    public class RenderStates
    {
        public bool ZBufferEnable, ZBufferWriteEnable = true, AlphaBlendEnable, StencilEnable, Lighting = true;
        public bool SpecularEnable, AntiAliasedLineEnable;
        public Blend SourceBlend = Blend.One, DestinationBlend = Blend.Zero;
        public BlendOperation BlendOperation = BlendOperation.Add;
        public ColorSource DiffuseMaterialSource = ColorSource.Color1;
        public Cull CullMode = Cull.CounterClockwise;
        public ShadeMode ShadeMode = ShadeMode.Gouraud;
        public ColorWriteEnable ColorWriteEnable = ColorWriteEnable.RedGreenBlueAlpha;
    }

    public class SamplerStateManager
    {
        public TextureFilter MagFilter = TextureFilter.Point, MinFilter = TextureFilter.Point, MipFilter = TextureFilter.None;
        public TextureAddress AddressU = TextureAddress.Wrap, AddressV = TextureAddress.Wrap;
        public int MaxAnisotropy = 1;
        public float MipMapLevelOfDetailBias;
        public bool SrgbTexture;
    }

    public class TextureStateManager
    {
        public TextureOperation ColorOperation, AlphaOperation;
        public TextureArgument ColorArgument1 = TextureArgument.TextureColor, ColorArgument2 = TextureArgument.Current;
        public TextureArgument AlphaArgument1 = TextureArgument.TextureColor, AlphaArgument2 = TextureArgument.Current;
        public int TextureCoordinateIndex;
        public TextureStateManager(int stage)
        {
            ColorOperation = stage == 0 ? TextureOperation.Modulate : TextureOperation.Disable;
            AlphaOperation = stage == 0 ? TextureOperation.SelectArg1 : TextureOperation.Disable;
            TextureCoordinateIndex = stage;
        }
    }

    // Sampler stages, texture stages and lights by index; an entry is made on first use.
    public class StateCollection<T>
    {
        private List<T> items = new List<T>();
        private Func<int, T> make;
        public StateCollection(Func<int, T> make) { this.make = make; }
        public T this[int index]
        {
            get
            {
                while (items.Count <= index) items.Add(make(items.Count));
                return items[index];
            }
        }
    }

    public class PixelShaderCaps
    {
        public int NumberTemps = 32, NumberInstructionSlots = 512, DynamicFlowControlDepth = 24;
    }

    /// <summary>
    /// Fixed figures, the same for every device and not read from any adapter.
    /// </summary>
    public class Caps
    {
        public int MaxActiveLights = 8, MaxPrimitiveCount = 0xFFFFF, MaxSimultaneousTextures = 8;
        public int MaxTextureAspectRatio = 8192, MaxTextureWidth = 8192, MaxTextureHeight = 8192;
        public int NumberSimultaneousRts = 4, MaxVertexIndex = 0xFFFFFF, MaxVertexShaderConst = 256;
        public float MaxPointSize = 8192, PixelShader1xMaxValue = float.MaxValue;
        public Version VertexShaderVersion = new Version(3, 0), PixelShaderVersion = new Version(3, 0);
        public PixelShaderCaps PixelShaderCaps = new PixelShaderCaps();
    }

    public class PresentParameters
    {
        public bool Windowed, EnableAutoDepthStencil;
        public SwapEffect SwapEffect;
        public int BackBufferWidth, BackBufferHeight, BackBufferCount, FullScreenRefreshRateInHz;
        public Format BackBufferFormat;
        public DepthFormat AutoDepthStencilFormat;
        public PresentInterval PresentationInterval;
        public PresentFlag PresentFlag;
        public MultiSampleType MultiSample;
        public Control DeviceWindow;

        public PresentParameters Clone() { return (PresentParameters)MemberwiseClone(); }
        public override string ToString()
        {
            return "Windowed " + Windowed + " " + BackBufferWidth + "x" + BackBufferHeight + " " + BackBufferFormat +
                " x" + BackBufferCount + " " + FullScreenRefreshRateInHz + "Hz depth " + EnableAutoDepthStencil + " " +
                AutoDepthStencilFormat + " " + SwapEffect + " " + PresentationInterval + " " + PresentFlag + " " + MultiSample + "\r\n";
        }
    }

    public class Device : IDisposable
    {
        private Control window;
        private PresentParameters presentParams;
        private Surface backBuffer, depthStencil, renderTarget;
        private BaseTexture[] textures;
        private static readonly Caps caps = new Caps();

        /// <summary>
        /// The adapter, device type and behaviour flags are ignored and only the first presentation
        /// parameters are read, so creation never fails for want of hardware, unlike Direct3D.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            window = renderWindow;
            setUp(presentationParameters[0]);
        }

        public event EventHandler DeviceLost;

        public PresentParameters PresentationParameters { get { return presentParams; } }
        public Caps DeviceCaps { get { return caps; } }
        public RenderStates RenderState { get; private set; }
        public StateCollection<SamplerStateManager> SamplerState { get; private set; }
        public StateCollection<TextureStateManager> TextureState { get; private set; }
        public StateCollection<Light> Lights { get; private set; }
        public Transforms Transform { get; private set; }
        public Material Material { get; set; }
        public Viewport Viewport { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }
        public VertexBuffer StreamSource { get; private set; }
        public bool InScene { get; private set; }

        // What was drawn, cleared and presented, for reading back.
        public int DrawCount { get; private set; }
        public PrimitiveType LastPrimitiveType { get; private set; }
        public Array LastVertices { get; private set; }
        public int ClearCount { get; private set; }
        public ClearFlags LastClearFlags { get; private set; }
        public Color LastClearColor { get; private set; }
        public float LastClearZ { get; private set; }
        public int LastClearStencil { get; private set; }
        public int PresentCount { get; private set; }

        // A windowed back buffer takes the window's client size, also on Reset (so a reset after
        // a resize follows the new size); a full-screen device window covers the screen mode.
        private void setUp(PresentParameters pp)
        {
            if (pp.MultiSample > MultiSampleType.FourSamples)
                throw new DirectXException("Multisample type not available", (int)ResultCode.InvalidCall);
            presentParams = pp.Clone();
            Control w = DeviceWindow;
            if (presentParams.Windowed)
            {
                if (w != null)
                {
                    presentParams.BackBufferWidth = Math.Max(1, w.ClientSize.Width);
                    presentParams.BackBufferHeight = Math.Max(1, w.ClientSize.Height);
                }
                if (presentParams.BackBufferFormat == Format.Unknown)
                    presentParams.BackBufferFormat = Format.X8R8G8B8;
            }
            else if (w is Form)
            {
                try
                {
                    ((Form)w).FormBorderStyle = FormBorderStyle.None;
                    w.Bounds = new Rectangle(0, 0, presentParams.BackBufferWidth, presentParams.BackBufferHeight);
                }
                catch (Exception) { }
            }
            backBuffer = new Surface(presentParams.BackBufferWidth, presentParams.BackBufferHeight, presentParams.BackBufferFormat,
                Usage.RenderTarget, Pool.Default, presentParams.MultiSample);
            depthStencil = !presentParams.EnableAutoDepthStencil ? null : new Surface(presentParams.BackBufferWidth,
                presentParams.BackBufferHeight, (Format)presentParams.AutoDepthStencilFormat, Usage.DepthStencil, Pool.Default, presentParams.MultiSample);
            SetRenderTarget(0, backBuffer);

            RenderState = new RenderStates { ZBufferEnable = presentParams.EnableAutoDepthStencil };
            SamplerState = new StateCollection<SamplerStateManager>(i => new SamplerStateManager());
            TextureState = new StateCollection<TextureStateManager>(i => new TextureStateManager(i));
            Lights = new StateCollection<Light>(i => new Light());
            Transform = new Transforms();
            Material = new Material();
            textures = new BaseTexture[16];
            StreamSource = null;
            Indices = null;
            VertexFormat = VertexFormats.None;
        }

        private Control DeviceWindow { get { return presentParams.DeviceWindow ?? window; } }

        /// <summary>
        /// The swap chain, back buffer number and type are ignored: there is one back buffer
        /// whatever is asked for.
        /// </summary>
        public Surface GetBackBuffer(int swapChain, int backBufferNumber, BackBufferType type) { return backBuffer; }
        public Surface DepthStencilSurface { get { return depthStencil; } }
        public Surface GetRenderTarget(int renderTargetIndex) { return renderTarget; }

        // As Direct3D does, a new target resets the viewport to the whole target.
        public void SetRenderTarget(int renderTargetIndex, Surface target)
        {
            // The target index is ignored, so every index replaces the one target, and null falls
            // back to the back buffer, whereas Direct3D refuses null for target 0.
            renderTarget = target ?? backBuffer;
            SurfaceDescription d = renderTarget.Description;
            Viewport = new Viewport { Width = d.Width, Height = d.Height, MaxZ = 1 };
        }

        public void SetTexture(int stage, BaseTexture texture) { textures[stage] = texture; }
        public BaseTexture GetTexture(int stage) { return textures[stage]; }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
            // The stream number and byte offset are ignored; an indexed draw records the whole
            // buffer's data from its start.
            StreamSource = streamData;
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            // No check is made that a depth or stencil clear has a depth buffer to clear, which
            // Direct3D refuses as an invalid call.
            ClearCount++;
            LastClearFlags = flags;
            LastClearColor = color;
            LastClearZ = zdepth;
            LastClearStencil = stencil;
            if ((flags & ClearFlags.Target) != 0)
                renderTarget.LastClearColor = color;
        }

        /// <summary>
        /// Only a flag is set, with no check for a scene begun twice or ended without beginning,
        /// both of which Direct3D refuses.
        /// </summary>
        public void BeginScene() { InScene = true; }
        public void EndScene() { InScene = false; }

        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
        {
            draw(primitiveType, primitiveCount, vertexStreamZeroData as Array);
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
        {
            // The index buffer, base vertex and index range are ignored; only the stream source's
            // vertices are recorded.
            draw(primitiveType, primCount, StreamSource == null ? null : StreamSource.Data);
        }

        private void draw(PrimitiveType type, int count, Array vertices)
        {
            // Draws are recorded whether or not a scene has begun, whereas Direct3D fails a draw
            // outside BeginScene and EndScene.
            DrawCount++;
            LastPrimitiveType = type;
            LastVertices = vertices;
        }

        // Paints the device window with the back buffer's last clear colour; a window that is
        // gone or not yet made is skipped.
        public void Present()
        {
            PresentCount++;
            Control w = DeviceWindow;
            if (w == null || w.IsDisposed || !w.IsHandleCreated)
                return;
            try
            {
                using (Graphics g = Graphics.FromHwnd(w.Handle))
                    g.Clear(Color.FromArgb(255, backBuffer.LastClearColor));
            }
            catch (Exception) { }
        }

        public void Reset(params PresentParameters[] presentationParameters)
        {
            if (DeviceLost != null)
                DeviceLost(this, EventArgs.Empty);
            setUp(presentationParameters[0]);
        }

        public bool CheckCooperativeLevel(out int result)
        {
            // Always reports success, so device loss is never signalled here, unlike Direct3D.
            result = (int)ResultCode.Success;
            return true;
        }

        /// <summary>
        /// Releases nothing and marks nothing, so the device stays usable after Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public static class Manager
    {
        private static bool isBackBufferFormat(Format f) { return f == Format.A8R8G8B8 || f == Format.X8R8G8B8; }

        public static bool CheckDeviceType(int adapter, DeviceType checkType, Format displayFormat, Format backBufferFormat, bool windowed)
        {
            return isBackBufferFormat(displayFormat) && isBackBufferFormat(backBufferFormat);
        }

        // Render targets: the back buffer formats and the float formats of a shader model 3 card.
        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
        {
            if (!isBackBufferFormat(adapterFormat))
                return false;
            if ((usage & Usage.DepthStencil) != 0)
                return checkFormat == Format.D24S8 || checkFormat == Format.D16;
            return isBackBufferFormat(checkFormat) || checkFormat == Format.G32R32F ||
                checkFormat == Format.A16B16G16R16F || checkFormat == Format.A32B32G32R32F;
        }

        public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, DepthFormat checkFormat)
        {
            return CheckDeviceFormat(adapter, deviceType, adapterFormat, usage, resourceType, (Format)checkFormat);
        }

        public static bool CheckDeviceMultiSampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultiSampleType multiSampleType)
        {
            return multiSampleType <= MultiSampleType.FourSamples;
        }
    }
}
