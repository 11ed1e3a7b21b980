/*
 * Runs a Unity-side WebRTC peer on the Awrtc library. It boots the call factory, gathers ICE
 * servers and configures a data-channel call. When a local RenderTexture exists, it publishes that
 * texture as a virtual video device through the nested feeder, which blits the texture and reads
 * it back asynchronously. Remote frames arrive as call events. They are copied into a CPU texture
 * and then into an output RenderTexture, and after a size change or a new connection the previous
 * image can be held for a set number of frames. Text messages are routed to stream-settings,
 * resolution-down, virtual-input or subclass handlers. Update pumps the call, reapplies changed
 * settings, swaps the feeder when the input texture changes and recreates a call that has stalled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Byn.Awrtc;
using Byn.Awrtc.Unity;
using TMPro;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;
using Application = UnityEngine.Application;
using CallEventArgs = Byn.Awrtc.CallEventArgs;
using MediaConfig = Byn.Awrtc.MediaConfig;
using NetworkConfig = Byn.Awrtc.NetworkConfig;


/// <summary>
/// Subclasses supply StartSignalingAsync, which Boot yields on as its last step, and
/// ContinueAfterRecreateDataOnly, which runs after RecreateCall. The empty virtual hooks are
/// optional.
/// </summary>
public abstract class AutoPeerBase : MonoBehaviour
{
    /// <summary>
    /// Source of the outgoing video. If it is null when needed, EnsureInputAvailable creates one.
    /// Assigning a different texture at runtime makes Update build a new feeder for it.
    /// </summary>
    [NonSerialized] public RenderTexture inputTexture;
    /// <summary>
    /// Created or resized to match each remote frame by EnsureOutputRT. Displayed remote frames are
    /// blitted here and then pushed to the remote buffer manager.
    /// </summary>
    private RenderTexture outputTexture;

    [Header("Stream Transition")]
    [SerializeField] private int streamFrameHold = 1;
    
    /// <summary>
    /// Set on CallAccepted, or by the first remote frame if still invalid. SendData targets this id
    /// when it is valid and otherwise calls Send without an id.
    /// </summary>
    protected ConnectionId _peer = ConnectionId.INVALID;

    [Header("Streaming Settings")] public PeerStreamingSettings streamingSettings;

    /// <summary>
    /// Replaced in Boot by defaultQualityConfig.streamFps when that value is positive. Used
    /// wherever a streaming fps of 0 needs a fallback.
    /// </summary>
    protected int defaultFPS = 60;

    protected ICall _call;
    protected bool _connected;
    protected NetworkConfig _netCfg;
    protected MediaConfig _media;

    private RtFeeder _feeder;
    protected bool _videoEnabled;

    private Texture2D _rxCpuTex;

    private StreamingSettings _lastAppliedStreaming;
    private RenderTexture _activeInput;

    /// <summary>
    /// Time.time of the latest remote frame. Together with _sawRemoteFrame it drives the stall
    /// check in Update.
    /// </summary>
    private float _lastRemoteFrameTime;
    /// <summary>
    /// Earliest time another call recreation may happen. CallAccepted sets it 1 s ahead, and each
    /// recreation sets it 5 s ahead.
    /// </summary>
    private float _nextVideoReconnectAllowed;
    private bool _sawRemoteFrame;
    /// <summary>
    /// Countdown of remote frames still to skip, set by PrepareStreamTransition.
    /// </summary>
    private int _pendingStreamFrameHold;
    /// <summary>
    /// Set on CallAccepted so the first remote frame of a connection prepares a hold even when the
    /// size has not changed.
    /// </summary>
    private bool _streamTransitionQueued;
    private RenderTexture _previousStreamFrame;

    private float _lastRemoteFrameDisplayTime;
    /// <summary>
    /// Starts at 120 and goes back to 120 on connect, call end, failure before video and Cleanup.
    /// Each displayed frame moves it 5% toward the instant rate: at 120 with frames 1/60 s apart,
    /// it becomes 120 + 0.05·(60−120) = 117.
    /// </summary>
    private float _remoteFpsInterpolated = 120f;
    private const float RemoteFpsLerpFactor = 0.05f;

    protected abstract System.Collections.IEnumerator StartSignalingAsync();
    protected abstract void ContinueAfterRecreateDataOnly();

    public bool IsConnected => _connected;

    /// <summary>
    /// Returns the current interpolated remote video FPS based on frame display timing.
    /// </summary>
    public float RemoteVideoLerpFPS => _remoteFpsInterpolated;

    /// <summary>
    /// Registers a named device with the Awrtc video input. At most Fps times per second it copies
    /// the source into a working ARGB32 texture, reads that back asynchronously into a managed
    /// buffer and pushes the bytes as a frame of that device.
    /// </summary>
    private class RtFeeder : IDisposable
    {
        public readonly string DeviceName;
        public int Fps;
        private readonly RenderTexture _src;
        /// <summary>
        /// Size of the registered device and of the working texture. It can differ from the source,
        /// which Blit scales.
        /// </summary>
        private int _targetW, _targetH;

        private IVideoInput _vi;
        private RenderTexture _working;
        /// <summary>
        /// Holds width·height·4 bytes, for example 1280·720·4 = 3,686,400. OnReadback reallocates
        /// it if the readback length differs.
        /// </summary>
        private byte[] _managed;
        /// <summary>
        /// Time.time at which the next capture is due. Tick advances it by one frame period.
        /// </summary>
        private float _nextTime;
        private bool _inited;
        private TextureFormat _dstFormat;
        private bool _deviceRegistered;
        /// <summary>
        /// Feeders of one peer share a device name, so only the feeder that added the device last
        /// removes it; an older feeder disposed after its successor leaves the device in place.
        /// </summary>
        private static readonly Dictionary<string, RtFeeder> s_DeviceOwners = new Dictionary<string, RtFeeder>();

        /// <summary>
        /// Only stores values: fps is clamped to at least 1, and override sizes of 0 or less fall
        /// back to the source size. Nothing is registered until Init.
        /// </summary>
        public RtFeeder(string deviceName, RenderTexture src, int fps, int overrideW, int overrideH)
        {
            DeviceName = deviceName;
            _src = src;
            Fps = Mathf.Max(1, fps);
            _targetW = overrideW > 0 ? overrideW : src.width;
            _targetH = overrideH > 0 ? overrideH : src.height;
        }

        /// <summary>
        /// Must run before Tick does anything. A second call does nothing, and a null source leaves
        /// the feeder uninitialised. It claims ownership of the device name, so a feeder disposed
        /// earlier or later no longer removes the device.
        /// </summary>
        public void Init()
        {
            if (_inited || _src == null) return;

            _vi = UnityCallFactory.Instance.VideoInput;

            _vi.AddDevice(DeviceName, _targetW, _targetH, Fps);
            _deviceRegistered = true;
            s_DeviceOwners[DeviceName] = this;

            // Readbacks are requested in the device's own pixel format, so the bytes can go to
            // UpdateFrame unconverted.
            _dstFormat = _vi.Format;

            _working = new RenderTexture(_targetW, _targetH, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB)
            {
                useMipMap = false, autoGenerateMips = false
            };
            _working.Create();

            int bytes = _targetW * _targetH * 4;
            _managed = new byte[bytes];

            _nextTime = Time.time;
            _inited = true;
            ResetMetrics();
        }

        /// <summary>
        /// Does nothing before Init. Non-positive arguments keep the current values. The device is
        /// removed and re-added at the new size, and the working texture, buffer and schedule are
        /// rebuilt.
        /// </summary>
        public void Reconfigure(int w, int h, int fps)
        {
            if (!_inited) return;
            if (w <= 0) w = _targetW;            
            if (h <= 0) h = _targetH;            
            if (fps <= 0) fps = Fps;

            if (_deviceRegistered)
            {
                // Removal errors are swallowed so the device can still be re-added below.
                try { _vi?.RemoveDevice(DeviceName); } catch {}
                _deviceRegistered = false;
            }

            if (_working != null)
            {
                UnityEngine.Object.Destroy(_working);
                _working = null;
            }

            _targetW = w;
            _targetH = h;
            Fps = Mathf.Max(1, fps);

            _vi.AddDevice(DeviceName, _targetW, _targetH, Fps);
            _deviceRegistered = true;
            s_DeviceOwners[DeviceName] = this;

            _working = new RenderTexture(_targetW, _targetH, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB)
            {
                useMipMap = false, autoGenerateMips = false
            };
            _working.Create();

            int bytes = _targetW * _targetH * 4;
            _managed = new byte[bytes];
            _nextTime = Time.time;
            ResetMetrics();
        }

        /// <summary>
        /// Called once per host Update. It skips until the deadline and until both textures exist
        /// on the GPU.
        /// </summary>
        public void Tick()
        {
            if (!_inited) return;
            if (Time.time < _nextTime) return;
            if (_src == null) return;

            if (!_src.IsCreated()) return;
            if (_working == null || !_working.IsCreated()) return;

            // The deadline advances from its previous value, not from now, which keeps the average
            // rate. At Fps 30 deadlines fall every 0.0333 s, and after a hitch each following
            // Update sends one frame until the deadline catches up.
            _nextTime += 1f / Fps;

            Graphics.Blit(_src, _working);
            // The result arrives later in OnReadback. Several requests can be in flight at once.
            AsyncGPUReadback.Request(_working, 0, _dstFormat, OnReadback);
        }

        private void OnReadback(AsyncGPUReadbackRequest r)
        {
            // A readback requested before Reconfigure changed the size is dropped, so old-size
            // bytes are never pushed under the new dimensions.
            if (!r.done || r.hasError || r.width != _targetW || r.height != _targetH) return;

            var native = r.GetData<byte>();
            if (_managed == null || _managed.Length != native.Length) _managed = new byte[native.Length];
            native.CopyTo(_managed);

            // The flip flag is set on platforms whose texture UV origin is at the bottom.
            bool flipY = !SystemInfo.graphicsUVStartsAtTop;
            if (_deviceRegistered)
            {
                // _vi is null after Dispose, so a readback finishing after disposal is dropped by
                // the null-conditional call.
                _vi?.UpdateFrame(DeviceName, _managed, _targetW, _targetH, 0, flipY);
            }
        }

        public void Dispose()
        {
            // Only the feeder recorded as owner of the name removes the device. The working
            // texture is destroyed in either case.
            if (_deviceRegistered && s_DeviceOwners.TryGetValue(DeviceName, out var owner) && owner == this)
            {
                try { _vi?.RemoveDevice(DeviceName); } catch {}
                _deviceRegistered = false;
            }

            if (_working != null)
            {
                UnityEngine.Object.Destroy(_working);
                _working = null;
            }

            _managed = null;
            _vi = null;
        }

        /// <summary>
        /// Empty. Called when a feeder is created, swapped or reconfigured and on connect.
        /// </summary>
        public void ResetMetrics()
        {
        }

        /// <summary>
        /// Empty. Called when a call ends.
        /// </summary>
        public void SummarizeMetrics()
        {
        }
    }

    /// <summary>
    /// Setup is asynchronous, so _call and _media stay null until Boot reaches them. Update and
    /// SendData check for that.
    /// </summary>
    protected virtual void Start()
    {
        StartCoroutine(Boot());
    }

    /// <summary>
    /// Override to indicate what FPS should be advertised to the remote peer
    /// as the "application FPS". The default advertises 0 (same as stream FPS).
    /// </summary>
    protected virtual int GetApplicationFpsForRemote() => 0;

    /// <summary>
    /// The order matters. The factory must be initialised before any call or video input is used,
    /// ICE servers go into _netCfg before the call is created, and the feeder must exist before
    /// media fields name its device. An init error ends the coroutine with no call.
    /// </summary>
    private IEnumerator Boot()
    {
        bool initDone = false;
        string initErr = null;
        UnityCallFactory.EnsureInit(() => { initDone = true; },
            e =>
            {
                initErr = e;
                initDone = true;
            });
        while (!initDone) yield return null;
        if (initErr != null)
        {
            yield break;
        }

        // Makes the quality preset's fps the fallback for every later fps of 0.
        if (streamingSettings != null && streamingSettings.defaultQualityConfig.streamFps > 0)
            defaultFPS = streamingSettings.defaultQualityConfig.streamFps;

        _netCfg = new NetworkConfig { SignalingUrl = SignalingHelper.SignalingUrl };
        ApplyAdvancedNetworkSettings(_netCfg);

        bool haveIce = false;
        // The error callback is ignored, so a failed fetch behaves like an empty server list.
        yield return AwrtcHelpers.FetchIceServers(SignalingHelper.IceBase, servers =>
        {
            foreach (var ice in servers) _netCfg.IceServers.Add(ice);
            haveIce = servers.Count > 0;
        }, _ => { });

        // Without any ICE server the call gets one public STUN server.
        if (!haveIce)
        {
            Debug.LogError("No IceServer found. Defaulting to google server");
            _netCfg.IceServers.Add(new IceServer("stun:stun.l.google.com:19302"));
        }

        // Video starts off and is switched on only when a feeder exists. EnsureMediaVideoFields
        // does nothing for a config with video off.
        _media = new MediaConfig { Audio = false, Video = false, UseDataChannels = true };
        ApplyAdvancedMediaSettings(_media);
        // Creates inputTexture if it is missing, so the feeder below has a source.
        EnsureInputAvailable();

        _videoEnabled = streamingSettings != null &&
                        TrySetupVideoFeeder(inputTexture, streamingSettings.streaming, out _feeder);

        if (_videoEnabled && _feeder != null)
        {
            ConfigureMediaForFeederInitial();
            _activeInput = inputTexture;
        }

        _call = UnityCallFactory.Instance.Create(_netCfg);
        // Local frame events are turned off. OnCallEvent only handles remote frames.
        _call.LocalFrameEvents = false;
        _call.CallEvent += OnCallEvent;

        // Fills any video fields still missing before the call is configured.
        EnsureMediaVideoFields(_media);
        _call.Configure(_media);

        // Baseline for Update's change check. Without it, the first Update would reapply and
        // resend settings.
        _lastAppliedStreaming = GetEffectiveStreaming();

        yield return StartSignalingAsync();
    }

    /// <summary>
    /// Copies isConference and maxIceRestart. RecreateCall runs this again so edits to the asset
    /// take effect on the new call.
    /// </summary>
    private void ApplyAdvancedNetworkSettings(NetworkConfig cfg)
    {
        if (cfg == null || streamingSettings == null) return;
        var a = streamingSettings.advancedNetwork;
        if (a == null) return;

        cfg.IsConference = a.isConference;
        cfg.MaxIceRestart = a.maxIceRestart;
    }

    /// <summary>
    /// Audio is forced off whenever settings exist. Non-positive size limits become null, which
    /// sets no constraint, and an empty codec list becomes null.
    /// </summary>
    private void ApplyAdvancedMediaSettings(MediaConfig m)
    {
        if (m == null || streamingSettings == null) return;

        // Always enforce video-only peers.
        m.Audio = false;

        var a = streamingSettings.advancedMedia;
        if (a == null) return;

        m.MinWidth  = a.minWidth  > 0 ? a.minWidth  : (int?)null;
        m.MinHeight = a.minHeight > 0 ? a.minHeight : (int?)null;
        m.MaxWidth  = a.maxWidth  > 0 ? a.maxWidth  : (int?)null;
        m.MaxHeight = a.maxHeight > 0 ? a.maxHeight : (int?)null;

        // Video codec preference: pass an explicit priority list to the native side.
        if (a.preferredVideoCodecs != null && a.preferredVideoCodecs.Length > 0)
        {
            m.VideoCodecs = a.preferredVideoCodecs;
        }
        else
        {
            m.VideoCodecs = null;
        }

        switch (a.contentHint)
        {
            case VideoContentHintOption.Motion:
                m.VideoContentHint = "motion";
                break;
            case VideoContentHintOption.Detail:
                m.VideoContentHint = "detail";
                break;
            case VideoContentHintOption.Text:
                m.VideoContentHint = "text";
                break;
            default:
                m.VideoContentHint = null;
                break;
        }
    }

    /// <summary>
    /// Non-positive values give 0. Everything else is clamped to 100–20000 kbit/s, so 50 becomes
    /// 100 and 25000 becomes 20000.
    /// </summary>
    private int NormalizeBitrate(int kBits)
    {
        if (kBits <= 0) return 0;
        return Mathf.Clamp(kBits, 100, 20000);
    }

    /// <summary>
    /// Runs each frame: pump call events, detect settings changes, sync bitrate, swap the feeder on
    /// a new input texture, tick the feeder, then check for a stall.
    /// </summary>
    protected virtual void Update()
    {
        // Call events, and therefore OnCallEvent and ReceiveRemoteFrame, run inside this call on
        // the main thread.
        _call?.Update();

        var eff = GetEffectiveStreaming();
        // Only width, height and fps take part, with zeros filled by GetEffectiveStreaming. An
        // inspector edit to these reapplies the settings and notifies a connected peer.
        if (!StreamingEquals(eff, _lastAppliedStreaming) && streamingSettings != null)
        {
            ApplyStreamingSettings(streamingSettings.streaming);
        }

        // Bitrate is not part of the comparison above, so it is copied into the media config each
        // frame instead.
        if (_media != null && streamingSettings != null)
        {
            int vb = NormalizeBitrate(streamingSettings.streaming.birateKbits);
            if (_media.VideoBitrateKbits != vb) _media.VideoBitrateKbits = vb;
        }

        // Runs only once the call exists and only when inputTexture has been reassigned since the
        // last feeder was built.
        if (_media != null && _call != null && inputTexture != null && inputTexture != _activeInput &&
            streamingSettings != null)
        {
            if (TrySetupVideoFeeder(inputTexture, streamingSettings.streaming, out var newFeeder) && newFeeder != null)
            {
                // The new feeder owns the shared device name by now, so disposing the old one
                // leaves the device registered.
                try { _feeder?.Dispose(); } catch { }
                _feeder = newFeeder;
                _activeInput = inputTexture;
                _videoEnabled = true;

                ConfigureMediaForFeederInitial();
                if (_connected) SendStreamSettings();
                // IdealFrameRate was just set by ConfigureMediaForFeederInitial, so it has a value
                // here.
                ApplicationHelper.SetTargetFrameRate(_media.IdealFrameRate.Value); 
                _feeder.ResetMetrics();
            }
        }

        _feeder?.Tick();

        // Runs only after a remote frame in the current connection. If the last frame was at t =
        // 100, at t > 110 the call is recreated, and no further attempt can follow before t + 5.
        if (_connected && _sawRemoteFrame && _lastRemoteFrameTime > 0f)
        {
            float t = Time.time;
            if (t - _lastRemoteFrameTime > 10f && t >= _nextVideoReconnectAllowed)
            {
                Debug.LogWarning("Call stalled. Trying to recreate call");
                _nextVideoReconnectAllowed = t + 5f;
                RecreateCall(_media);
            }
        }
    }

    /// <summary>
    /// Can run more than once, since every field is nulled after release. OnDisable, OnDestroy and
    /// OnApplicationQuit all call it.
    /// </summary>
    private void Cleanup()
    {
        try { _feeder?.Dispose(); } catch { }
        _feeder = null;

        if (_rxCpuTex != null)
        {
            Destroy(_rxCpuTex);
            _rxCpuTex = null;
        }

        if (_previousStreamFrame != null)
        {
            _previousStreamFrame.Release();
            Destroy(_previousStreamFrame);
            _previousStreamFrame = null;
        }

        if (_call != null)
        {
            _call.CallEvent -= OnCallEvent;
            _call.Dispose();
            _call = null;
        }

        _remoteFpsInterpolated = 120f;
        _lastRemoteFrameDisplayTime = 0f;
    }

    protected virtual void OnDisable() => Cleanup();
    
    protected virtual void OnDestroy() => Cleanup();
    
    void OnApplicationQuit() => Cleanup();

    protected virtual void OnRemoteHangup()
    {
    }
    
    protected virtual void OnTransientFailure(string reason)
    {
    }

    protected virtual void OnConnected()
    {
    }

    protected virtual void OnCustomControlMessage(string s)
    {
    }

    /// <summary>
    /// Return true to consume binary data. Otherwise it is decoded as UTF-8 and handled as a
    /// control message.
    /// </summary>
    protected virtual bool OnCustomDataMessage(byte[] data)
    {
        return false;
    }

    /// <summary>
    /// Called whenever a remote video frame has just been displayed.
    /// Updates the interpolated remote FPS based on the time between frames.
    /// </summary>
    protected virtual void OnRemoteFrameDisplayed()
    {
        // Unscaled time keeps the measured rate independent of Time.timeScale.
        float now = Time.unscaledTime;
        // The first frame after a reset only records its time.
        if (_lastRemoteFrameDisplayTime > 0f)
        {
            float dt = now - _lastRemoteFrameDisplayTime;
            if (dt > 0f)
            {
                float instantFps = 1f / dt;
                _remoteFpsInterpolated =
                    Mathf.Lerp(_remoteFpsInterpolated, instantFps, RemoteFpsLerpFactor);
            }
        }

        _lastRemoteFrameDisplayTime = now;
    }

    /// <summary>Override to react when the remote peer requests a lower resolution.</summary>
    protected virtual void OnResolutionDownRequest()
    {
    }

    /// <summary>Override to adjust settings before the initial SET_STREAM send.</summary>
    protected virtual void OnBeforeInitialStreamSettings()
    {
    }


    /// <summary>
    /// Dispatches the call's events. Casts follow the event type the library reports.
    /// </summary>
    private void OnCallEvent(object sender, CallEventArgs e)
    {
        switch (e.Type)
        {
            // Builds the replacement feeder before disposing the old one, so ownership of the
            // device name passes to the new feeder.
            case CallEventType.ConfigurationFailed:
                EnsureInputAvailable();

                if (streamingSettings != null)
                {
                    bool ok = TrySetupVideoFeeder(inputTexture, streamingSettings.streaming, out var newFeeder);
                    try { _feeder?.Dispose(); } catch { }
                    _feeder = null;

                    if (ok && newFeeder != null)
                    {
                        _feeder = newFeeder;
                        _videoEnabled = true;

                        ConfigureMediaForFeederAfterFailure();
                        _activeInput = inputTexture;
                        // A nullable comparison with null is false, so an unset IdealFrameRate
                        // falls back to defaultFPS.
                        ApplicationHelper.SetTargetFrameRate(_media.IdealFrameRate > 0
                            ? _media.IdealFrameRate.Value
                            : defaultFPS);
                    }
                    else
                    {
                        _videoEnabled = true;
                        _media.Video = true;
                    }
                }
                break;

            // Resets the per-connection stall and FPS state, allows the first recreation 1 s later
            // and queues a hold so the first remote frame keeps any previous image.
            case CallEventType.CallAccepted:
            {
                var ev = (CallAcceptedEventArgs)e;
                _peer = ev.ConnectionId;
                _connected = true;

                Debug.Log("Connected to peer");
                _sawRemoteFrame = false;
                _lastRemoteFrameTime = 0f;
                _nextVideoReconnectAllowed = Time.time + 1f;
                _remoteFpsInterpolated = 120f;
                _lastRemoteFrameDisplayTime = 0f;

                _streamTransitionQueued = true;

                // Runs before SendStreamSettings, so a subclass can still change streamingSettings
                // for the first stream-settings send.
                OnBeforeInitialStreamSettings();

                SendStreamSettings();
                OnConnected();
                _feeder?.ResetMetrics();
                break;
            }

            case CallEventType.CallEnded:
                _peer = ConnectionId.INVALID;
                _connected = false;
                _sawRemoteFrame = false;
                _lastRemoteFrameTime = 0f;
                _remoteFpsInterpolated = 120f;
                _lastRemoteFrameDisplayTime = 0f;
                _feeder?.SummarizeMetrics();
                OnRemoteHangup();
                // Clears remote input state when the peer leaves.
                VirtualInput.Reset();
                break;

            case CallEventType.Message:
            {
                var m = (MessageEventArgs)e;
                HandleControlMessage(m.Content);
                break;
            }

            // Empty payloads are ignored. Subclasses see the bytes before any text parsing.
            case CallEventType.DataMessage:
            {
                var d = (DataMessageEventArgs)e;
                if (d.Content == null || d.Content.Length == 0) break;
                if (OnCustomDataMessage(d.Content)) break;

                var s = Encoding.UTF8.GetString(d.Content);
                HandleControlMessage(s);
                break;
            }

            case CallEventType.FrameUpdate:
            {
                var fe = (FrameUpdateEventArgs)e;
                if (!fe.IsRemote || fe.Frame == null) return;
                ReceiveRemoteFrame(fe);
                break;
            }

            case CallEventType.ConnectionFailed:
            case CallEventType.ListeningFailed:
            {
                var err = (ErrorEventArgs)e;

                // Once video has been received, the connection state is kept. The stall check in
                // Update can still recreate the call.
                if (!_sawRemoteFrame)
                {
                    _peer = ConnectionId.INVALID;
                    _connected = false;
                    _lastRemoteFrameTime = 0f;
                    _remoteFpsInterpolated = 120f;
                    _lastRemoteFrameDisplayTime = 0f;
                }

                // The reason is the event type, plus ": " and the info text when present.
                var reason = e.Type + (err.Info != null ? ": " + err.Info : "");
                OnTransientFailure(reason);
                break;
            }
        }
    }

    /// <summary>
    /// Requires an existing _call. The old call is unsubscribed and disposed before the new one is
    /// built from _netCfg and configured with the given media. The subclass then restarts its flow.
    /// </summary>
    protected void RecreateCall(MediaConfig media)
    {
        _call.CallEvent -= OnCallEvent;
        _call.Dispose();

        ApplyAdvancedNetworkSettings(_netCfg);
        _call = UnityCallFactory.Instance.Create(_netCfg);
        _call.LocalFrameEvents = false;
        _call.CallEvent += OnCallEvent;

        EnsureMediaVideoFields(media);

        _call.Configure(media);
        ContinueAfterRecreateDataOnly();
    }

    /// <summary>
    /// Needs _feeder and inputTexture to be set. Zero settings fall back to the input size and
    /// feeder fps: with settings 0×0@0 and a 1920×1080 input at 60 fps, the result is 1920×1080@60.
    /// </summary>
    private void ConfigureMediaForFeederInitial()
    {
        if (streamingSettings == null) return;
        var s = streamingSettings.streaming;
        _media.Video = true;
        _media.VideoBitrateKbits = NormalizeBitrate(s.birateKbits);
        _media.VideoDeviceName = _feeder.DeviceName;

        _media.IdealWidth = s.width > 0 ? s.width : inputTexture.width;
        _media.IdealHeight = s.height > 0 ? s.height : inputTexture.height;
        _media.IdealFrameRate = s.fps > 0 ? s.fps : _feeder.Fps;
    }

    /// <summary>
    /// Same as the initial version, except that a missing input texture or fps keeps the values
    /// already in _media.
    /// </summary>
    private void ConfigureMediaForFeederAfterFailure()
    {
        if (streamingSettings == null) return;
        var s = streamingSettings.streaming;
        _media.Video = true;
        _media.VideoBitrateKbits = NormalizeBitrate(s.birateKbits);
        _media.VideoDeviceName = _feeder.DeviceName;

        _media.IdealWidth = s.width > 0 ? s.width : (inputTexture ? inputTexture.width : _media.IdealWidth);
        _media.IdealHeight = s.height > 0 ? s.height : (inputTexture ? inputTexture.height : _media.IdealHeight);
        _media.IdealFrameRate = s.fps > 0 ? s.fps :
            (_feeder.Fps > 0 ? _feeder.Fps : _media.IdealFrameRate);
    }

    /// <summary>
    /// Returns false with a null feeder when rt is null or Init throws, and disposes any half-built
    /// feeder. The device name comes from the runtime type, so a UserPeer gets
    /// "userpeer_unity_texture", and every feeder of one class shares that name.
    /// </summary>
    private bool TrySetupVideoFeeder(RenderTexture rt, StreamingSettings settings, out RtFeeder feeder)
    {
        feeder = null;
        if (rt == null)
        {
            return false;
        }

        RtFeeder tmp = null;
        try
        {
            var fps = settings.fps > 0 ? settings.fps : defaultFPS;
            // A width or height of 0 lets the feeder use the render texture's own size.
            int w = settings.width > 0 ? settings.width : 0;
            int h = settings.height > 0 ? settings.height : 0;

            tmp = new RtFeeder(this.GetType().Name.ToLower() + "_unity_texture", rt, fps, w, h);
            tmp.Init();
            feeder = tmp;
            return true;
        }
        catch (Exception)
        {
            try { tmp?.Dispose(); } catch { }
            feeder = null;
            return false;
        }
    }

    /// <summary>
    /// Returns true when a texture was created or resized, and false when the existing size already
    /// matches. A created 1280×720 texture asked for 1920×1080 is released, resized and recreated,
    /// and the method returns true.
    /// </summary>
    private bool EnsureRTSize(ref RenderTexture rt, int w, int h, string defaultName)
    {
        bool needsRelease = false;

        if (rt == null)
        {
            rt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear)
            {
                name = defaultName,
                useMipMap = false,
                autoGenerateMips = false
            };
            rt.Create();
            return true;
        }

        bool wrongSize = rt.width != w || rt.height != h;

        // A texture not yet created on the GPU can be resized without Release.
        if (!rt.IsCreated())
        {
            if (wrongSize)
            {
                rt.width = w;
                rt.height = h;
                needsRelease = true;
            }

            rt.Create();
            return needsRelease;
        }

        if (wrongSize)
        {
            rt.Release();
            rt.width = w;
            rt.height = h;
            rt.Create();
            needsRelease = true;
        }

        return needsRelease;
    }

    /// <summary>
    /// The return value tells ReceiveRemoteFrame that the remote size changed or that output was
    /// allocated for the first time.
    /// </summary>
    private bool EnsureOutputRT(int w, int h) => EnsureRTSize(ref outputTexture, w, h, GetType().Name + "_RemoteRT");

    private void EnsureInputRT(int w, int h) => EnsureRTSize(ref inputTexture, w, h, GetType().Name + "_LocalInputRT");

    /// <summary>
    /// Only creates a texture and never resizes an existing one. Missing sizes default to 64×64.
    /// </summary>
    private void EnsureInputAvailable()
    {
        if (inputTexture == null)
        {
            int w = 64;
            int h = 64;

            if (streamingSettings != null)
            {
                var s = streamingSettings.streaming;
                w = s.width > 0 ? s.width : 64;
                h = s.height > 0 ? s.height : 64;
            }

            EnsureInputRT(w, h);
        }
    }

    /// <summary>
    /// Only acts on configs with video on. It may build a feeder, then fills the device name and
    /// any ideal size or fps that is 0 or below from the input texture, the feeder or defaultFPS.
    /// </summary>
    private void EnsureMediaVideoFields(MediaConfig m)
    {
        if (m == null) return;
        if (!m.Video) return;

        EnsureInputAvailable();

        if (_feeder == null && streamingSettings != null &&
            TrySetupVideoFeeder(inputTexture, streamingSettings.streaming, out var newFeeder))
        {
            _feeder = newFeeder;
            _videoEnabled = true;
        }

        if (string.IsNullOrEmpty(m.VideoDeviceName) && _feeder != null)
        {
            m.VideoDeviceName = _feeder.DeviceName;
        }

        if (m.IdealWidth <= 0)
            m.IdealWidth = inputTexture ? inputTexture.width : 64;
        if (m.IdealHeight <= 0)
            m.IdealHeight = inputTexture ? inputTexture.height : 64;
        if (m.IdealFrameRate <= 0)
            m.IdealFrameRate = (_feeder != null && _feeder.Fps > 0) ? _feeder.Fps : defaultFPS;
    }

    /// <summary>
    /// Reallocates only when the buffer is missing or its size differs from the requested size.
    /// </summary>
    private void EnsureTransitionBuffer(int width, int height)
    {
        if (_previousStreamFrame == null || _previousStreamFrame.width != width || _previousStreamFrame.height != height)
        {
            if (_previousStreamFrame != null)
            {
                _previousStreamFrame.Release();
                Destroy(_previousStreamFrame);
            }

            _previousStreamFrame = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear)
            {
                name = GetType().Name + "_PrevStreamRT",
                useMipMap = false,
                autoGenerateMips = false
            };
            _previousStreamFrame.Create();
        }
    }

    /// <summary>
    /// Copies what outputTexture shows now into _previousStreamFrame, sized to match. Returns false
    /// when there is no created output.
    /// </summary>
    private bool CaptureCurrentStreamFrame()
    {
        if (outputTexture == null || !outputTexture.IsCreated())
        {
            return false;
        }

        EnsureTransitionBuffer(outputTexture.width, outputTexture.height);
        if (_previousStreamFrame == null)
        {
            return false;
        }

        Graphics.Blit(outputTexture, _previousStreamFrame);
        return true;
    }

    /// <summary>
    /// A hold is armed only with a captured previous frame. With streamFrameHold 1 the next
    /// incoming frame is skipped and the one after it is displayed.
    /// </summary>
    private void PrepareStreamTransition(bool hasPreviousFrame)
    {
        _pendingStreamFrameHold = streamFrameHold > 0 && hasPreviousFrame ? streamFrameHold : 0;
    }

    private void BlitStreamFrame(Texture source)
    {
        if (outputTexture == null)
        {
            return;
        }

        Graphics.Blit(source, outputTexture);
    }

    /// <summary>
    /// The frame is always disposed in finally, including on the early returns.
    /// </summary>
    private void ReceiveRemoteFrame(FrameUpdateEventArgs frameArgs)
    {
        var frame = frameArgs.Frame;
        if (frame == null) return;

        try
        {
            // A frame that arrives before CallAccepted still marks the peer connected and runs
            // OnConnected.
            if (!_connected)
            {
                if (!_peer.IsValid())
                {
                    _peer = frameArgs.ConnectionId;
                }

                _connected = true;
                OnConnected();
            }

            bool hadOutput = outputTexture != null && outputTexture.IsCreated();
            // Copies the frame into _rxCpuTex. Resize and hold handling below run only when this
            // returns true.
            bool haveCpu = UnityMediaHelper.UpdateTexture(frame, ref _rxCpuTex);

            if (_rxCpuTex == null)
            {
                return;
            }

            int remoteW = _rxCpuTex.width;
            int remoteH = _rxCpuTex.height;
            bool handledFreshFrame = false;

            if (haveCpu)
            {
                // The previous image can only be kept if an output existed before this frame.
                bool canHoldPreviousFrame = hadOutput;
                if (canHoldPreviousFrame)
                {
                    CaptureCurrentStreamFrame();
                }

                if (EnsureOutputRT(remoteW, remoteH))
                {
                    if (canHoldPreviousFrame && _previousStreamFrame != null)
                    {
                        // The old-size frame is stretched into the resized output, so the screen
                        // keeps the old image instead of an empty texture during the hold.
                        Graphics.Blit(_previousStreamFrame, outputTexture);
                    }

                    PrepareStreamTransition(canHoldPreviousFrame);
                    handledFreshFrame = true;
                    _streamTransitionQueued = false;
                }
            }

            // Covers a new connection without a resize: the current image is held in place.
            if (!handledFreshFrame && _streamTransitionQueued)
            {
                if (hadOutput)
                {
                    CaptureCurrentStreamFrame();
                }

                PrepareStreamTransition(hadOutput);
                _streamTransitionQueued = false;
            }

            // Held frames still count as received, so a hold never triggers the stall check.
            _lastRemoteFrameTime = Time.time;
            _sawRemoteFrame = true;

            if (_pendingStreamFrameHold > 0)
            {
                _pendingStreamFrameHold--;
            }
            else
            {
                BlitStreamFrame(_rxCpuTex);
                // Only displayed frames reach the buffer manager and the FPS measurement.
                if (ComsManager.Instance != null) ComsManager.Instance.remoteBufferManager.PushVideoFrame(outputTexture);
                OnRemoteFrameDisplayed();
            }
        }
        finally
        {
            frame.Dispose();
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins: stream settings, resolution-down,
    /// virtual input, then the subclass.
    /// </summary>
    private void HandleControlMessage(string s)
    {
        if (string.IsNullOrEmpty(s)) return;

        if (PeerProtocol.TryParseSetStream(s, out int w, out int h, out int fps, out int appFps))
        {
            ApplyRemoteSettings(w, h, fps, appFps);
            return;
        }

        if (s == PeerProtocol.CmdResolutionDown)
        {
            OnResolutionDownRequest();
            return;
        }

        if (VirtualInput.TryApplyFromNetworkString(s))
        {
            return;
        }

        OnCustomControlMessage(s);
    }

    /// <summary>
    /// Ignores sizes that are non-positive or above the GPU's maximum texture size. Only UserPeer
    /// instances apply the request.
    /// </summary>
    private void ApplyRemoteSettings(int w, int h, int fps, int appFps)
    {
        if (w <= 0 || h <= 0) return;

        int maxTextureSize = SystemInfo.maxTextureSize;
        if (w > maxTextureSize || h > maxTextureSize) return;

        if (streamingSettings == null)
        {
            return;
        }

        if (this is UserPeer)
        {
            if (fps > 0)
            {
                streamingSettings.streaming.width = w;
                streamingSettings.streaming.height = h;
                streamingSettings.streaming.fps = fps;

                // notifyPeer is false so applying the remote request does not send settings back
                // to the requester.
                ApplyStreamingSettings(streamingSettings.streaming, notifyPeer: false);
            }

            // Main thread cap:
            // Prefer the reported application FPS (appFps) if available; otherwise,
            // fall back to stream fps to keep "Use stream FPS" semantics correct.
            int effAppFps = appFps > 0 ? appFps : fps;
            if (effAppFps > 0)
            {
                ApplicationHelper.SetTargetFrameRate(effAppFps);

                var pm = ProgramManager.Instance;
                if (pm != null && pm.main != null)
                {
                    pm.main.TargetFrameRate = effAppFps;
                }
            }
        }
    }

    /// <summary>
    /// Fills zeros from the input texture and feeder, and the app fps falls back to the stream fps.
    /// Settings 0×0@0 with a 1280×720 input, a 60 fps feeder and no override send (1280, 720, 60,
    /// 60). Nothing is sent while the size is still unknown.
    /// </summary>
    private void SendStreamSettings()
    {
        if (streamingSettings == null) return;

        var ss = streamingSettings.streaming;
        int w = ss.width > 0 ? ss.width : (inputTexture ? inputTexture.width : 0);
        int h = ss.height > 0 ? ss.height : (inputTexture ? inputTexture.height : 0);
        int fps = ss.fps > 0 ? ss.fps : (_feeder != null ? _feeder.Fps : 0);

        int appFps = GetApplicationFpsForRemote();
        if (appFps <= 0)
        {
            appFps = fps;
        }

        if (w > 0 && h > 0)
        {
            var msg = PeerProtocol.BuildSetStream(w, h, fps, appFps);
            SendData(msg);
        }
    }

    /// <summary>
    /// Fills zero width and height from inputTexture and zero fps from the feeder or defaultFPS.
    /// This is the form compared in Update.
    /// </summary>
    private StreamingSettings GetEffectiveStreaming()
    {
        if (streamingSettings == null) return default;
        var s = streamingSettings.streaming;

        if (s.width <= 0 && inputTexture) s.width = inputTexture.width;
        if (s.height <= 0 && inputTexture) s.height = inputTexture.height;
        if (s.fps <= 0 && _feeder != null)
            s.fps = _feeder.Fps > 0 ? _feeder.Fps : defaultFPS;
        if (s.fps <= 0) s.fps = defaultFPS;

        return s;
    }

    /// <summary>
    /// Bitrate is left out on purpose, since Update syncs it separately.
    /// </summary>
    private bool StreamingEquals(StreamingSettings a, StreamingSettings b) =>
        a.width == b.width && a.height == b.height && a.fps == b.fps;

    /// <summary>
    /// Stores the settings, resizes the input texture, reconfigures the feeder, records the new
    /// baseline and optionally tells a connected peer. Zero values keep the current size and fps.
    /// </summary>
    public void ApplyStreamingSettings(StreamingSettings s, bool notifyPeer = true)
    {
        if (streamingSettings != null)
        {
            streamingSettings.streaming = s;
        }

        if (s.width > 0 && s.height > 0)
        {
            EnsureInputRT(s.width, s.height);
        }

        if (_feeder != null)
        {
            int fps = s.fps > 0 ? s.fps : _feeder.Fps;
            int w = s.width > 0 ? s.width : inputTexture.width;
            int h = s.height > 0 ? s.height : inputTexture.height;

            _feeder.Reconfigure(w, h, fps);
        }

        _lastAppliedStreaming = GetEffectiveStreaming();

        if (notifyPeer && _connected)
            SendStreamSettings();

        if (_media != null && streamingSettings != null)
        {
            _media.VideoBitrateKbits = NormalizeBitrate(streamingSettings.streaming.birateKbits);
        }
    }

    /// <summary>
    /// Silently drops the data when there is no call, no connection or an empty string.
    /// </summary>
    public void SendData(string data, bool reliable = true)
    {
        if (_call == null || !_connected || String.IsNullOrEmpty(data)) return;

        if (_peer.IsValid()) _call.Send(data, reliable, _peer);
        else _call.Send(data, reliable);
    }

    public void SendData(int data, bool reliable = true)
    {
        // Encodes the value as 4 bytes in the platform's byte order.
        var bytes = BitConverter.GetBytes(data);
        SendData(bytes, reliable);
    }

    public void SendData(byte[] data, bool reliable = true)
    {
        if (_call == null || !_connected || data == null) return;

        if (_peer.IsValid()) _call.Send(data, reliable, _peer);
        else _call.Send(data, reliable);
    }

    public void SendData(System.Collections.BitArray bits, bool reliable = true)
    {
        if (bits == null) return;

        // Packs the bits into ceil(n/8) bytes, so 10 bits become 2 bytes. Bit 0 becomes the lowest
        // bit of the first byte.
        var bytes = new byte[(bits.Length + 7) / 8];
        bits.CopyTo(bytes, 0);
        SendData(bytes, reliable);
    }
}
