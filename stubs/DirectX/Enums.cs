// A stand-in for Managed DirectX, no rasterising: the Direct3D enumerations the project uses,
// with Direct3D's numbers.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public enum Format
    {
        Unknown = 0, R8G8B8 = 20, A8R8G8B8 = 21, X8R8G8B8 = 22, R5G6B5 = 23, A2B10G10R10 = 31,
        A8B8G8R8 = 32, X8B8G8R8 = 33, G16R16 = 34, A2R10G10B10 = 35, A16B16G16R16 = 36,
        D32 = 71, D15S1 = 73, D24S8 = 75, D24X8 = 77, D16 = 80, D24SingleS8 = 83,
        G16R16F = 112, A16B16G16R16F = 113, R32F = 114, G32R32F = 115, A32B32G32R32F = 116,
        R8G8B8G8 = 0x47424752, G8R8G8B8 = 0x42475247,
    }
    public enum DepthFormat { Unknown = 0, D32 = 71, D15S1 = 73, D24S8 = 75, D24X8 = 77, D16 = 80, D24SingleS8 = 83 }
    [Flags] public enum Usage { None = 0, RenderTarget = 1, DepthStencil = 2, WriteOnly = 8, Dynamic = 0x200 }
    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2, Scratch = 3 }
    public enum ResourceType { Surface = 1, Volume = 2, Textures = 3, VolumeTexture = 4, CubeTexture = 5, VertexBuffer = 6, IndexBuffer = 7 }
    public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40, MixedVertexProcessing = 0x80 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }
    public enum PresentInterval { Default = 0, One = 1, Two = 2, Three = 4, Four = 8, Immediate = unchecked((int)0x80000000) }
    [Flags] public enum PresentFlag { None = 0, LockableBackBuffer = 1, DiscardDepthStencil = 2, DeviceClip = 4, Video = 0x10 }
    public enum MultiSampleType { None = 0, NonMaskable = 1, TwoSamples = 2, ThreeSamples = 3, FourSamples = 4, EightSamples = 8, SixteenSamples = 16 }
    public enum BackBufferType { Mono = 0, Left = 1, Right = 2 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }
    public enum Blend
    {
        Zero = 1, One = 2, SourceColor = 3, InvSourceColor = 4, SourceAlpha = 5, InvSourceAlpha = 6,
        DestinationAlpha = 7, InvDestinationAlpha = 8, DestinationColor = 9, InvDestinationColor = 10, SourceAlphaSat = 11,
    }
    public enum BlendOperation { Add = 1, Subtract = 2, RevSubtract = 3, Min = 4, Max = 5 }
    public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }
    public enum ShadeMode { Flat = 1, Gouraud = 2, Phong = 3 }
    public enum ColorSource { Material = 0, Color1 = 1, Color2 = 2 }
    [Flags] public enum ColorWriteEnable { Red = 1, Green = 2, Blue = 4, Alpha = 8, RedGreenBlue = 7, RedGreenBlueAlpha = 15 }
    public enum TextureOperation
    {
        Disable = 1, SelectArg1 = 2, SelectArg2 = 3, Modulate = 4, Modulate2X = 5, Modulate4X = 6,
        Add = 7, AddSigned = 8, AddSigned2X = 9, Subtract = 10,
    }
    public enum TextureArgument { Diffuse = 0, Current = 1, TextureColor = 2, TFactor = 3, Specular = 4, Temp = 5, Constant = 6 }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2, Anisotropic = 3 }
    public enum TextureAddress { Wrap = 1, Mirror = 2, Clamp = 3, Border = 4, MirrorOnce = 5 }
    public enum LightType { Point = 1, Spot = 2, Directional = 3 }
    [Flags] public enum VertexFormats { None = 0, Position = 0x2, Transformed = 0x4, Normal = 0x10, Diffuse = 0x40, Specular = 0x80, Texture1 = 0x100 }
    [Flags] public enum LockFlags { None = 0, ReadOnly = 0x10, NoSystemLock = 0x800, NoOverwrite = 0x1000, Discard = 0x2000 }
    public enum Filter { None = 1, Point = 2, Linear = 3, Triangle = 4, Box = 5 }
    [Flags] public enum FX { None = 0, DoNotSaveState = 1, DoNotSaveShaderState = 2, DoNotSaveSamplerState = 4 }
    [Flags] public enum ShaderFlags
    {
        None = 0, Debug = 1, SkipValidation = 2, SkipOptimization = 4, PackMatrixRowMajor = 8,
        PackMatrixColumnMajor = 0x10, PartialPrecision = 0x20, NoPreshader = 0x100, NotCloneable = 0x800,
    }
    public enum ParameterType
    {
        Void = 0, Boolean = 1, Integer = 2, Float = 3, String = 4, Texture = 5, Texture1D = 6, Texture2D = 7,
        Texture3D = 8, TextureCube = 9,
    }
    public enum ResultCode
    {
        Success = 0,
        DeviceLost = unchecked((int)0x88760868),
        DeviceNotReset = unchecked((int)0x88760869),
        NotAvailable = unchecked((int)0x8876086A),
        InvalidCall = unchecked((int)0x8876086C),
    }
}
