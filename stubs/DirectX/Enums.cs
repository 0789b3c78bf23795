// A stand-in for Managed DirectX, no rasterising: the Direct3D enumerations the project uses,
// with Direct3D's numbers.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public enum Format
    {
        Unknown = 0, R8G8B8 = 20, A8R8G8B8 = 21, X8R8G8B8 = 22, A2B10G10R10 = 31,
        A8B8G8R8 = 32, X8B8G8R8 = 33, G16R16 = 34, A2R10G10B10 = 35, A16B16G16R16 = 36,
        D24S8 = 75, D16 = 80,
        G16R16F = 112, A16B16G16R16F = 113, G32R32F = 115, A32B32G32R32F = 116,
        R8G8B8G8 = 0x47424752, G8R8G8B8 = 0x42475247,
    }
    public enum DepthFormat { Unknown = 0, D32 = 71, D15S1 = 73, D24S8 = 75, D24X8 = 77, D16 = 80, D24SingleS8 = 83 }
    [Flags] public enum Usage { None = 0, RenderTarget = 1, DepthStencil = 2, WriteOnly = 8 }
    public enum Pool { Default = 0, Managed = 1 }
    public enum ResourceType { Surface = 1, Textures = 3 }
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { HardwareVertexProcessing = 0x40 }
    public enum SwapEffect { Discard = 1 }
    public enum PresentInterval { Default = 0, One = 1 }
    [Flags] public enum PresentFlag { DiscardDepthStencil = 2 }
    public enum MultiSampleType { None = 0, TwoSamples = 2, FourSamples = 4, EightSamples = 8, SixteenSamples = 16 }
    public enum BackBufferType { Mono = 0 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
    public enum PrimitiveType { TriangleList = 4, TriangleFan = 6 }
    public enum Blend { Zero = 1, One = 2, InvSourceColor = 4, SourceAlpha = 5, InvSourceAlpha = 6 }
    public enum BlendOperation { Add = 1 }
    public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }
    public enum ShadeMode { Gouraud = 2 }
    public enum ColorSource { Material = 0, Color1 = 1 }
    [Flags] public enum ColorWriteEnable { Red = 1, Green = 2, Blue = 4, Alpha = 8, RedGreenBlueAlpha = 15 }
    public enum TextureOperation { Disable = 1, SelectArg1 = 2, Modulate = 4, Add = 7 }
    public enum TextureArgument { Diffuse = 0, Current = 1, TextureColor = 2 }
    public enum TextureFilter { None = 0, Point = 1, Linear = 2 }
    public enum TextureAddress { Wrap = 1 }
    public enum LightType { Point = 1, Spot = 2, Directional = 3 }
    [Flags] public enum VertexFormats { None = 0, Position = 0x2, Transformed = 0x4, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }
    /// <summary>
    /// No lock flags are defined in this stub, unlike Managed DirectX, whose LockFlags has values
    /// such as ReadOnly and Discard.
    /// </summary>
    [Flags] public enum LockFlags { }
    public enum Filter { None = 1 }
    [Flags] public enum FX { None = 0 }
    [Flags] public enum ShaderFlags { NoPreshader = 0x100, NotCloneable = 0x800 }
    // The texture types are found by name from the HLSL type (Effect.statement).
    public enum ParameterType
    {
        Boolean = 1, Integer = 2, Float = 3, Texture = 5, Texture1D = 6, Texture2D = 7,
        Texture3D = 8, TextureCube = 9,
    }
    public enum ResultCode
    {
        Success = 0,
        DeviceLost = unchecked((int)0x88760868),
        DeviceNotReset = unchecked((int)0x88760869),
        InvalidCall = unchecked((int)0x8876086C),
    }
}
