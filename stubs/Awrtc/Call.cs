// Stand-in for Byn.Awrtc's call: a WebRtcCSharp PollingPeer whose signalling is relayed through
// the signaling server at NetworkConfig.SignalingUrl. Relay messages are JSON objects
// {type, room, data}: the call sends listen, call and signal; the server answers listening,
// connected, joined, signal, left and error. Events are raised from Update().
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using WebRtcCSharp;

namespace Byn.Awrtc
{
    public class RelayMessage
    {
        public string type, room, data;
    }

    /// <summary>One WebSocket to the relay: messages out are sent in order, messages in are queued.</summary>
    sealed class SignalingClient : IDisposable
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
        readonly ClientWebSocket _socket = new ClientWebSocket();
        readonly ConcurrentQueue<RelayMessage> _in = new ConcurrentQueue<RelayMessage>();
        readonly Channel<RelayMessage> _out = Channel.CreateUnbounded<RelayMessage>();

        public SignalingClient(string url, RelayMessage first)
        {
            Send(first);
            _ = Run(url);
        }

        public void Send(RelayMessage m) => _out.Writer.TryWrite(m);

        public bool TryReceive(out RelayMessage m) => _in.TryDequeue(out m);

        async Task Run(string url)
        {
            try
            {
                await _socket.ConnectAsync(new Uri(url), CancellationToken.None);
                _ = Receive();
                await foreach (var m in _out.Reader.ReadAllAsync())
                    await _socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(m, Json), WebSocketMessageType.Text, true, CancellationToken.None);
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception e)
            {
                _in.Enqueue(new RelayMessage { type = "error", data = e.Message });
            }
        }

        async Task Receive()
        {
            var buffer = new byte[64 * 1024];
            var message = new List<byte>();
            try
            {
                while (true)
                {
                    var r = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    message.AddRange(new ArraySegment<byte>(buffer, 0, r.Count));
                    if (!r.EndOfMessage) continue;
                    _in.Enqueue(JsonSerializer.Deserialize<RelayMessage>(message.ToArray(), Json));
                    message.Clear();
                }
            }
            catch (Exception)
            {
            }
            _in.Enqueue(new RelayMessage { type = "closed" });
        }

        public void Dispose() => _out.Writer.TryComplete();
    }

    /// <summary>
    /// A call of one connection. Both sides open a reliable and an unreliable data channel; each
    /// message on them starts with a byte saying whether a string (0) or bytes (1) follow.
    /// </summary>
    public sealed class WebRtcCall : ICall
    {
        readonly PeerFactory _factory;
        readonly NetworkConfig _network;
        MediaConfig _config = new MediaConfig();
        SignalingClient _signaling;
        PollingPeer _peer;
        IPollingMediaStream _remote;
        ConnectionId _id = ConnectionId.INVALID;
        bool _listening, _accepted, _ended, _disposed;
        static short s_nextId;
        readonly List<CallEventArgs> _events = new List<CallEventArgs>();

        /// <summary>
        /// The value is stored but has no effect in this stub: no local-frame event is ever raised,
        /// and ReceiveFrame reports only remote frames. In Awrtc, setting this makes the call
        /// deliver FrameUpdate events for its own local video.
        /// </summary>
        public bool LocalFrameEvents { get; set; }
        public event CallEventHandler CallEvent;

        internal WebRtcCall(PeerFactory factory, NetworkConfig network)
        {
            _factory = factory;
            _network = network;
        }

        /// <summary>
        /// Keeps the config, which the call applies when its peer is made; fails when video is
        /// asked of a device that was never added.
        /// </summary>
        public void Configure(MediaConfig config)
        {
            _config = config;
            _events.Add(config.Video && !HasDevice(config.VideoDeviceName)
                ? new ErrorEventArgs(CallEventType.ConfigurationFailed, "no video device " + config.VideoDeviceName)
                : new CallEventArgs(CallEventType.ConfigurationComplete));
        }

        WebRtcCSharp.MediaConfig ToPeerConfig(MediaConfig config)
        {
            var media = new WebRtcCSharp.MediaConfig { audio = config.Audio, video = config.Video };
            if (config.Video) media.videoDeviceName = config.VideoDeviceName;
            if (config.IdealWidth.HasValue) media.idealWidth = config.IdealWidth.Value;
            if (config.IdealHeight.HasValue) media.idealHeight = config.IdealHeight.Value;
            if (config.IdealFrameRate.HasValue) media.idealFrameRate = config.IdealFrameRate.Value;
            if (config.VideoBitrateKbits.HasValue) media.videoBitrateKbits = config.VideoBitrateKbits.Value;
            if (config.VideoContentHint != null) media.videoContentHint = config.VideoContentHint;
            foreach (var codec in config.VideoCodecs ?? new string[0]) media.videoCodecs.Add(codec);
            return media;
        }

        bool HasDevice(string name)
        {
            using (var devices = _factory.GetVideoDevices())
            {
                for (int i = 0; i < devices.Count; i++)
                {
                    if (devices[i] == name) return true;
                }
            }
            return false;
        }

        public void Listen(string address) => Connect(true, address);

        public void Call(string address) => Connect(false, address);

        void Connect(bool listen, string room)
        {
            ClosePeer();
            _signaling?.Dispose();
            _listening = listen;
            _signaling = new SignalingClient(_network.SignalingUrl, new RelayMessage { type = listen ? "listen" : "call", room = room });
        }

        void CreatePeer(bool offer)
        {
            ClosePeer();
            var config = new PeerConfig();
            foreach (var server in _network.IceServers)
            {
                var ice = new WebRtcCSharp.IceServer { username = server.Username ?? "", password = server.Credential ?? "" };
                foreach (var url in server.Urls) ice.urls.Add(url);
                config.servers.Add(ice);
            }
            using (var media = ToPeerConfig(_config))
            {
                _peer = _factory.CreatePollingPeer(config, media, false);
            }
            _peer.CreateDataChannel("reliable", true);
            _peer.CreateDataChannel("unreliable", false);
            _id = new ConnectionId(++s_nextId);
            _accepted = _ended = false;
            if (offer) _peer.CreateOffer();
        }

        void ClosePeer()
        {
            if (_peer == null) return;
            _peer.Close();
            Relay();
            _remote?.Dispose();
            _peer.Dispose();
            _remote = null;
            _peer = null;
        }

        void Relay()
        {
            while (_peer.HasSignalingMessage()) _signaling?.Send(new RelayMessage { type = "signal", data = _peer.DequeueSignalingMessage() });
        }

        public void Send(string message, bool reliable = true) => Send(message, reliable, _id);

        /// <summary>
        /// Both id overloads ignore the ConnectionId here and always send to this call's single
        /// peer, unlike Awrtc, where the id selects the connection that receives the message.
        /// </summary>
        public void Send(string message, bool reliable, ConnectionId id) => Send(0, Encoding.UTF8.GetBytes(message), reliable);

        public void Send(byte[] data, bool reliable = true) => Send(data, reliable, _id);

        public void Send(byte[] data, bool reliable, ConnectionId id) => Send(1, data, reliable);

        void Send(byte kind, byte[] data, bool reliable)
        {
            if (_peer == null) return;
            var bytes = new byte[data.Length + 1];
            bytes[0] = kind;
            data.CopyTo(bytes, 1);
            _peer.Send(reliable ? 0 : 1, bytes, 0, (uint)bytes.Length);
        }

        public void Update()
        {
            if (_disposed) return;
            while (_signaling != null && _signaling.TryReceive(out var m)) OnRelay(m);
            if (_peer != null)
            {
                _peer.Update();
                Relay();
                var state = _peer.GetConnectionState();
                if (state == PollingPeer.ConnectionState.Connected && !_accepted)
                {
                    _accepted = true;
                    _events.Add(new CallAcceptedEventArgs(_id));
                }
                ReceiveData();
                ReceiveFrame();
                if (state == PollingPeer.ConnectionState.Disconnected && _accepted) End();
            }
            var events = _events.ToArray();
            _events.Clear();
            foreach (var e in events)
            {
                if (_disposed) break;
                CallEvent?.Invoke(this, e);
            }
        }

        void OnRelay(RelayMessage m)
        {
            switch (m.type)
            {
                case "listening":
                    _events.Add(new CallEventArgs(CallEventType.WaitForIncomingCall));
                    break;
                case "joined":
                    CreatePeer(false);
                    break;
                case "connected":
                    CreatePeer(true);
                    break;
                case "signal":
                    _peer?.AddSignalingMessage(m.data);
                    break;
                case "left":
                    if (_peer == null) break;
                    ReceiveData();
                    End();
                    break;
                case "error":
                    if (_peer != null) break;
                    _events.Add(new ErrorEventArgs(_listening ? CallEventType.ListeningFailed : CallEventType.ConnectionFailed, m.data));
                    _signaling?.Dispose();
                    _signaling = null;
                    break;
            }
        }

        void End()
        {
            if (!_ended && _accepted) _events.Add(new CallEndedEventArgs(_id));
            _ended = true;
            ClosePeer();
        }

        void ReceiveData()
        {
            int index = -1;
            using (var buffer = WebRtcWrap.Alloc(1024))
            {
                while (_peer != null && _peer.DequeueDataChannelMessage(ref index, buffer))
                {
                    var bytes = new byte[buffer.size()];
                    WebRtcWrap.Copy(buffer, bytes, (uint)bytes.Length);
                    if (bytes.Length == 0) continue;
                    var content = new byte[bytes.Length - 1];
                    Array.Copy(bytes, 1, content, 0, content.Length);
                    _events.Add(bytes[0] == 0
                        ? (CallEventArgs)new MessageEventArgs(_id, Encoding.UTF8.GetString(content), index == 0)
                        : new DataMessageEventArgs(_id, content, index == 0));
                }
            }
        }

        void ReceiveFrame()
        {
            if (_peer == null) return;
            _remote = _remote ?? _peer.GetRemoteStream();
            if (_remote == null || !_remote.HasFrame()) return;
            var rgba = new byte[_remote.CalculateByteSize(ImageFormat.kABGR)];
            _remote.GetImageData(ImageFormat.kABGR, rgba, (uint)rgba.Length);
            _events.Add(new FrameUpdateEventArgs(_id, true, new BufferedFrame(rgba, _remote.GetWidth(), _remote.GetHeight())));
            _remote.FreeCurrentImage();
        }

        public void Dispose()
        {
            if (_disposed) return;
            ClosePeer();
            _signaling?.Dispose();
            _signaling = null;
            _disposed = true;
        }
    }

    sealed class BufferedFrame : IFrame
    {
        public byte[] Buffer { get; private set; }
        public int Width { get; }
        public int Height { get; }

        public BufferedFrame(byte[] rgba, int width, int height)
        {
            Buffer = rgba;
            Width = width;
            Height = height;
        }

        public void Dispose() => Buffer = null;
    }
}
