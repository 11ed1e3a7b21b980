// Stand-in for Byn.Awrtc: the configs, ids, events and interfaces that the game's scripts use.
using System;
using System.Collections.Generic;

namespace Byn.Awrtc
{
    public struct ConnectionId
    {
        public static readonly ConnectionId INVALID = new ConnectionId(-1);
        public short id;
        public ConnectionId(short id) { this.id = id; }
        public bool IsValid() => id != INVALID.id;
    }

    public class IceServer
    {
        public readonly List<string> Urls = new List<string>();
        public string Username, Credential;

        public IceServer(string url, string username = "", string credential = "")
        {
            Urls.Add(url);
            Username = username;
            Credential = credential;
        }
    }

    public class NetworkConfig
    {
        public List<IceServer> IceServers { get; } = new List<IceServer>();
        public string SignalingUrl;
        public bool IsConference;
        public int MaxIceRestart;
    }

    public class MediaConfig
    {
        public bool Audio, Video, UseDataChannels = true;
        public int? MinWidth, MinHeight, MaxWidth, MaxHeight, IdealWidth, IdealHeight, IdealFrameRate, VideoBitrateKbits;
        public string VideoDeviceName, VideoContentHint;
        public string[] VideoCodecs;
    }

    public enum CallEventType
    {
        Invalid, WaitForIncomingCall, CallAccepted, CallEnded, ConfigurationComplete, ConfigurationFailed,
        ConnectionFailed, ListeningFailed, Message, DataMessage, FrameUpdate
    }

    public class CallEventArgs : EventArgs
    {
        public CallEventType Type { get; }
        public CallEventArgs(CallEventType type) { Type = type; }
    }

    public class CallAcceptedEventArgs : CallEventArgs
    {
        public ConnectionId ConnectionId { get; }
        public CallAcceptedEventArgs(ConnectionId id) : base(CallEventType.CallAccepted) { ConnectionId = id; }
    }

    public class CallEndedEventArgs : CallEventArgs
    {
        public ConnectionId ConnectionId { get; }
        public CallEndedEventArgs(ConnectionId id) : base(CallEventType.CallEnded) { ConnectionId = id; }
    }

    public class ErrorEventArgs : CallEventArgs
    {
        public string Info { get; }
        public ErrorEventArgs(CallEventType type, string info) : base(type) { Info = info; }
    }

    public class MessageEventArgs : CallEventArgs
    {
        public ConnectionId ConnectionId { get; }
        public string Content { get; }
        public bool Reliable { get; }
        public MessageEventArgs(ConnectionId id, string content, bool reliable) : base(CallEventType.Message)
        {
            ConnectionId = id;
            Content = content;
            Reliable = reliable;
        }
    }

    public class DataMessageEventArgs : CallEventArgs
    {
        public ConnectionId ConnectionId { get; }
        public byte[] Content { get; }
        public bool Reliable { get; }
        public DataMessageEventArgs(ConnectionId id, byte[] content, bool reliable) : base(CallEventType.DataMessage)
        {
            ConnectionId = id;
            Content = content;
            Reliable = reliable;
        }
    }

    public class FrameUpdateEventArgs : CallEventArgs
    {
        public ConnectionId ConnectionId { get; }
        public bool IsRemote { get; }
        public IFrame Frame { get; }
        public FrameUpdateEventArgs(ConnectionId id, bool isRemote, IFrame frame) : base(CallEventType.FrameUpdate)
        {
            ConnectionId = id;
            IsRemote = isRemote;
            Frame = frame;
        }
    }

    public delegate void CallEventHandler(object sender, CallEventArgs e);

    /// <summary>A video frame as RGBA32 pixels, first row at the top.</summary>
    public interface IFrame : IDisposable
    {
        byte[] Buffer { get; }
        int Width { get; }
        int Height { get; }
    }

    public interface IVideoInput
    {
        UnityEngine.TextureFormat Format { get; }
        void AddDevice(string name, int width, int height, int fps);
        void RemoveDevice(string name);
        bool UpdateFrame(string name, byte[] rgba, int width, int height, int rotation, bool firstRowIsBottom);
    }

    public interface ICall : IDisposable
    {
        bool LocalFrameEvents { get; set; }
        event CallEventHandler CallEvent;
        void Configure(MediaConfig config);
        void Listen(string address);
        void Call(string address);
        void Send(string message, bool reliable = true);
        void Send(string message, bool reliable, ConnectionId id);
        void Send(byte[] data, bool reliable = true);
        void Send(byte[] data, bool reliable, ConnectionId id);
        void Update();
    }
}
