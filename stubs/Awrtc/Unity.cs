// Stand-in for Byn.Awrtc.Unity: the factory of calls and video devices, and the texture helper,
// on the project's WebRtcCSharp binding.
using System;
using Byn.Awrtc;
using UnityEngine;
using WebRtcCSharp;

namespace Byn.Awrtc.Unity
{
    public sealed class UnityCallFactory
    {
        public static UnityCallFactory Instance { get; private set; }
        readonly PeerFactory _factory;

        public IVideoInput VideoInput { get; }

        UnityCallFactory(PeerFactory factory)
        {
            _factory = factory;
            VideoInput = new VideoDevices(factory.GetVideoInput());
        }

        /// <summary>Creates the one factory on first use; either callback is called at once.</summary>
        public static void EnsureInit(Action onSuccess, Action<string> onFailure)
        {
            try
            {
                if (Instance == null)
                {
                    var factory = PeerFactory.Create();
                    if (factory == null || !factory.Initialize(new PeerFactoryConfig())) throw new InvalidOperationException("native factory failed");
                    Instance = new UnityCallFactory(factory);
                }
            }
            catch (Exception e)
            {
                onFailure?.Invoke(e.Message);
                return;
            }
            onSuccess?.Invoke();
        }

        public ICall Create(NetworkConfig config) => new WebRtcCall(_factory, config);

        sealed class VideoDevices : IVideoInput
        {
            readonly VideoInput _input;
            public VideoDevices(VideoInput input) { _input = input; }
            public TextureFormat Format => TextureFormat.RGBA32;
            public void AddDevice(string name, int width, int height, int fps) => _input.AddDevice(name, width, height, fps);
            public void RemoveDevice(string name) => _input.RemoveDevice(name);
            public bool UpdateFrame(string name, byte[] rgba, int width, int height, int rotation, bool firstRowIsBottom) =>
                _input.UpdateFrame(name, rgba, rgba.Length, width, height, rotation, firstRowIsBottom);
        }
    }

    public static class UnityMediaHelper
    {
        /// <summary>Copies the frame's pixels into the texture, made or resized to fit.</summary>
        public static bool UpdateTexture(IFrame frame, ref Texture2D tex)
        {
            if (frame?.Buffer == null) return false;
            if (tex == null) tex = new Texture2D(frame.Width, frame.Height, TextureFormat.RGBA32, false);
            else if (tex.width != frame.Width || tex.height != frame.Height) tex.Reinitialize(frame.Width, frame.Height);
            tex.LoadRawTextureData(frame.Buffer);
            tex.Apply();
            return true;
        }
    }
}
