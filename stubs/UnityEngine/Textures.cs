// Stand-in for the Unity engine: textures held as RGBA32 pixels in memory, Graphics.Blit,
// AsyncGPUReadback and ScreenCapture working on those pixels.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        /// <summary>RGBA32, four bytes a pixel, row 0 first.</summary>
        internal byte[] pixels = Array.Empty<byte>();
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;

        internal void Allocate() => pixels = new byte[width * height * 4];
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width;
            this.height = height;
            Allocate();
        }

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            Allocate();
            return true;
        }

        public void LoadRawTextureData(byte[] data) => Array.Copy(data, pixels, Math.Min(data.Length, pixels.Length));

        public void Apply() { }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height;
        public RenderTextureFormat colorFormat;
    }

    public class RenderTexture : Texture
    {
        bool _created;
        public bool useMipMap, autoGenerateMips;
        public int antiAliasing = 1;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, 0, desc.colorFormat) { }

        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor { width = width, height = height, colorFormat = format };

        public bool Create()
        {
            if (!_created || pixels.Length != width * height * 4) Allocate();
            _created = true;
            return true;
        }

        public void Release()
        {
            _created = false;
            pixels = Array.Empty<byte>();
        }

        public bool IsCreated() => _created;

        internal override void DestroyNow()
        {
            Release();
            base.DestroyNow();
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, new Vector2(1f, 1f), new Vector2(0f, 0f));

        /// <summary>
        /// Each destination pixel takes the source pixel at uv * scale + offset, nearest neighbour;
        /// a scale of (1, -1) with offset (0, 1) flips the rows.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            if (source == null || dest == null) return;
            if (!dest.IsCreated()) dest.Create();
            int sw = source.width, sh = source.height;
            if (source.pixels.Length < sw * sh * 4 || sw == 0 || sh == 0) return;
            for (int y = 0; y < dest.height; y++)
            {
                float v = (y + 0.5f) / dest.height * scale.y + offset.y;
                int sy = Math.Clamp((int)Math.Floor(v * sh), 0, sh - 1);
                for (int x = 0; x < dest.width; x++)
                {
                    float u = (x + 0.5f) / dest.width * scale.x + offset.x;
                    int sx = Math.Clamp((int)Math.Floor(u * sw), 0, sw - 1);
                    Buffer.BlockCopy(source.pixels, (sy * sw + sx) * 4, dest.pixels, (y * dest.width + x) * 4, 4);
                }
            }
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Copies the screen bottom row first, as Unity's game view readback does.</summary>
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture) =>
            Graphics.Blit(EngineLoop.Screen, renderTexture, new Vector2(1f, -1f), new Vector2(0f, 1f));
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal byte[] data;
        public int width { get; internal set; }
        public int height { get; internal set; }
        public bool done => data != null;
        public bool hasError => data == null;
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>((T[])(object)data);
    }

    public static class AsyncGPUReadback
    {
        /// <summary>Answers of this frame's requests, which EngineLoop gives in the next frame.</summary>
        internal static readonly List<Action> Answers = new List<Action>();

        /// <summary>
        /// Copies the texture's RGBA32 pixels now and answers in the next frame after its Update,
        /// as a GPU answers some frames later.
        /// </summary>
        public static void Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest { data = (byte[])src.pixels.Clone(), width = src.width, height = src.height };
            Answers.Add(() => callback?.Invoke(request));
        }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        readonly T[] _items;
        public NativeArray(T[] items) { _items = items; }
        public int Length => _items.Length;
        public T this[int index] => _items[index];
        public void CopyTo(T[] array) => Array.Copy(_items, array, _items.Length);
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>Placeholder: the scripts import this namespace without using it.</summary>
    public static class UnsafeUtility { }
}
