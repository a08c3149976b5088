// Stand-in for SlimDX.Direct3D9 (Direct3D 9 through SlimDX). There is no Direct3D here: the device
// accepts every setting and keeps the last transforms, lights and material, and draws nothing.
// Meshes are empty (no vertices, no materials).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SlimDX.Direct3D9
{
    public class Direct3D9Exception : Exception
    {
        public Direct3D9Exception(string message) : base(message) { }
    }

    public static class ResultCode
    {
        public static Result Success { get { return new Result { Code = 0 }; } }
        public static Result DeviceLost { get { return new Result { Code = unchecked((int)0x88760868) }; } }
        public static Result DeviceHung { get { return new Result { Code = unchecked((int)0x88760874) }; } }
        public static Result DeviceNotReset { get { return new Result { Code = unchecked((int)0x88760869) }; } }
    }

    public class Direct3D : IDisposable
    {
        public void Dispose() { }
    }

    public class PresentParameters
    {
        public bool Windowed { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public Format AutoDepthStencilFormat { get; set; }
        public int BackBufferCount { get; set; }
        public PresentFlags PresentFlags { get; set; }
        public Format BackBufferFormat { get; set; }
        public int BackBufferHeight { get; set; }
        public int BackBufferWidth { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public MultisampleType Multisample { get; set; }
        public int MultisampleQuality { get; set; }
        public PresentInterval PresentationInterval { get; set; }
    }

    public struct Material
    {
        public Color4 Diffuse, Ambient, Emissive;
    }

    public struct ExtendedMaterial
    {
        public Material MaterialD3D { get; set; }
    }

    public struct Light
    {
        public LightType Type { get; set; }
        public Color4 Diffuse { get; set; }
        public Color4 Ambient { get; set; }
        public Color4 Specular { get; set; }
        public Vector3 Direction { get; set; }
        public float Attenuation0 { get; set; }
        public float Attenuation1 { get; set; }
        public float Attenuation2 { get; set; }
        public float Range { get; set; }
    }

    public class Device : IDisposable
    {
        readonly Dictionary<TransformState, Matrix> mTransforms = new Dictionary<TransformState, Matrix>();
        readonly Dictionary<int, Light> mLights = new Dictionary<int, Light>();
        readonly Dictionary<RenderState, object> mRenderStates = new Dictionary<RenderState, object>();

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
        }

        public Material Material { get; set; }

        public Result TestCooperativeLevel() { return ResultCode.Success; }
        public Result Reset(params PresentParameters[] presentParameters) { return ResultCode.Success; }

        public void SetRenderState(RenderState state, bool value) { mRenderStates[state] = value; }
        public void SetRenderState<T>(RenderState state, T value) where T : struct { mRenderStates[state] = value; }
        public void SetTransform(TransformState state, Matrix value) { mTransforms[state] = value; }
        public void SetLight(int index, Light light) { mLights[index] = light; }
        public void EnableLight(int index, bool enable) { }

        public void Clear(ClearFlags flags, Color4 color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void Dispose() { }
    }

    public struct VertexBufferDescription
    {
    }

    public class VertexBuffer
    {
        internal byte[] Data = new byte[0];
        public VertexBufferDescription Description { get { return new VertexBufferDescription(); } }
        public DataStream Lock(int offset, int size, LockFlags flags) { return new DataStream(Data); }
        public void Unlock() { }
    }

    public class Mesh : IDisposable
    {
        readonly VertexBuffer mVertexBuffer = new VertexBuffer();

        public static Mesh FromMemory(Device device, byte[] memory, MeshFlags flags) { return new Mesh(); }
        public static Mesh CreateText(Device device, System.Drawing.Font font, string text, float deviation, float extrusion) { return new Mesh(); }
        public static Mesh CreateCylinder(Device device, float radius1, float radius2, float length, int slices, int stacks) { return new Mesh(); }

        public int VertexCount { get { return 0; } }
        public int BytesPerVertex { get { return 12; } }
        public VertexBuffer VertexBuffer { get { return mVertexBuffer; } }

        public DataStream LockVertexBuffer(LockFlags flags) { return mVertexBuffer.Lock(0, 0, flags); }
        public void UnlockVertexBuffer() { }
        public ExtendedMaterial[] GetMaterials() { return new ExtendedMaterial[0]; }
        public void OptimizeInPlace(MeshOptimizeFlags flags) { }
        public void DrawSubset(int subset) { }
        public void Dispose() { }
    }

    public class Sprite
    {
    }

    public class Font : IDisposable
    {
        public Font(Device device, System.Drawing.Font font) { }

        // Returns the height of the text drawn; nothing is drawn here.
        public int DrawString(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color4 color) { return 0; }
        public void OnLostDevice() { }
        public void OnResetDevice() { }
        public void Dispose() { }
    }

    public enum SwapEffect { Discard = 1, Flip, Copy }
    public enum Format { Unknown = 0, X8R8G8B8 = 22, D16 = 80 }
    [Flags] public enum PresentFlags { None = 0, DiscardDepthStencil = 2 }
    public enum MultisampleType { None = 0, NonMaskable = 1 }
    public enum PresentInterval { Default = 0 }
    public enum DeviceType { Hardware = 1, Reference, Software }
    [Flags] public enum CreateFlags { None = 0, SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40, Multithreaded = 0x4 }
    public enum RenderState { ZEnable = 7, DitherEnable = 26, DestinationBlend = 20, CullMode = 22, Lighting = 137, MultisampleAntialias = 161 }
    public enum Cull { None = 1, Clockwise, Counterclockwise }
    public enum Blend { DestinationAlpha = 7 }
    public enum TransformState { View = 2, Projection = 3, World = 256 }
    public enum LightType { Point = 1, Spot, Directional }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }
    [Flags] public enum LockFlags { None = 0, ReadOnly = 0x10 }
    [Flags] public enum MeshFlags { Managed = 0x220, SystemMemory = 0x110 }
    [Flags] public enum MeshOptimizeFlags { Compact = 0x01000000, AttributeSort = 0x02000000, VertexCache = 0x04000000 }
    [Flags] public enum DrawTextFormat { Left = 0, ExpandTabs = 0x40, NoClip = 0x100 }
}
