/*
 * Tests the peer connection layer: factory version and log callback filtering, connection states
 * through connect and close, renegotiation and ICE restart on a live call, data channel delivery
 * by index, and how misuse is reported as exceptions or false results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WebRtcCSharp;
using Xunit;
using State = WebRtcCSharp.PollingPeer.ConnectionState;

public class PeerTests
{
    [Fact]
    public void FactoryReportsItsVersionAndLogsAtTheChosenSeverity()
    {
        var lines = new List<string>();
        LogCallback cb = lines.Add;
        Assert.False(string.IsNullOrEmpty(WebRtcWrap.GetVersion()));
        Assert.False(string.IsNullOrEmpty(WebRtcWrap.GetWebRtcVersion()));
        Assert.False(WebRtcWrap.IsDebugBuild());

        // The callback receives lines at LS_INFO and above, so initialization reports itself.
        WebRtcWrap.SetLogCallback(cb, LoggingSeverity.LS_INFO);
        var f = PeerFactory.Create();
        Assert.True(f.Initialize(new PeerFactoryConfig()));
        Assert.Contains(lines, l => l.Contains("factory initialized"));

        // Raising the level to LS_ERROR filters out the initialization line; after
        // ResetLogCallback nothing reaches the list even at LS_VERBOSE.
        WebRtcWrap.SetDebugLogLevel(LoggingSeverity.LS_ERROR);
        int seen = lines.Count;
        f.Initialize(new PeerFactoryConfig());
        Assert.Equal(seen, lines.Count);

        WebRtcWrap.SetDebugLogLevel(LoggingSeverity.LS_VERBOSE);
        WebRtcWrap.ResetLogCallback();
        f.Initialize(new PeerFactoryConfig());
        Assert.Equal(seen, lines.Count);
        // The delegate is handed to native code, so it is kept alive until the end of the test.
        GC.KeepAlive(cb);
    }

    [Fact]
    public void PeersConnectThroughSignallingAndSeeTheOtherClose()
    {
        var config = new PeerConfig();
        var ice = new IceServer { username = "u", password = "p" };
        ice.urls.Add("stun:127.0.0.1:3478");
        config.servers.Add(ice);
        config.identity = new PeerIdentity { groupId = 1, peerId = 2 };
        Assert.Equal("stun:127.0.0.1:3478", config.servers[0].urls[0]);
        Assert.Equal("p", config.servers[0].password);

        // Pair's default A is replaced by a peer with the ICE server and identity; it starts
        // Initialized with no remote stream and is Connecting once it has made its offer.
        var p = new Pair { A = Pair.Factory.CreatePollingPeer(config, new MediaConfig(), false) };
        Assert.Equal(State.Initialized, p.A.GetConnectionState());
        Assert.Null(p.A.GetRemoteStream());
        p.A.CreateOffer();
        Assert.Equal(State.Connecting, p.A.GetConnectionState());
        p.Pump();
        Assert.Equal(State.Connected, p.A.GetConnectionState());
        Assert.Equal(State.Connected, p.B.GetConnectionState());

        // Closing one side, or cleaning it up, reaches the other as Disconnected after a pump.
        p.B.Close();
        p.Pump();
        Assert.Equal(State.Disconnected, p.A.GetConnectionState());
        Assert.Equal(State.Disconnected, p.B.GetConnectionState());

        var q = new Pair().Connect();
        q.A.Cleanup();
        q.Pump();
        Assert.Equal(State.Disconnected, q.B.GetConnectionState());
    }

    [Fact]
    public void RenegotiationAndIceRestartKeepTheCallAndStatsCountTraffic()
    {
        var a = Pair.Factory.CreatePollingPeer(new PeerConfig(), new MediaConfig(), true);
        var p = new Pair { A = a };
        a.CreateDataChannel("first", true);
        p.Connect();
        // After the connect no negotiation is pending; each new channel or ICE restart raises the
        // flag once, and reading it clears it.
        Assert.False(a.DequeueNegotiationNeeded());
        a.CreateDataChannel("second", false);
        Assert.True(a.DequeueNegotiationNeeded());
        Assert.False(a.DequeueNegotiationNeeded());
        a.RestartIce();
        Assert.True(a.DequeueNegotiationNeeded());
        // A fresh offer carries the second channel and the restarted ICE over without dropping the
        // call.
        a.CreateOffer();
        p.Pump();
        Assert.Equal(State.Connected, p.B.GetConnectionState());
        Assert.Equal("second", p.B.GetDataChannelLabel(1));

        a.Send(1, new byte[] { 1, 2, 3 }, 0, 3);
        p.Pump();
        // Stats come back as JSON text counting the three bytes sent on channel 1.
        Assert.Contains("\"bytesSent\":3", a.DequeueStats());
        Assert.Contains("\"bytesReceived\":3", p.B.DequeueStats());
    }

    [Fact]
    public void DataChannelMessagesArriveOnTheirChannelByteForByte()
    {
        var p = new Pair(channel: "chat");
        p.B.CreateDataChannel("events", false);
        // Both sides make a "chat" channel with the same flag, and these end up as one at index 0,
        // so each side counts two channels, with "events" at index 1.
        p.B.CreateDataChannel("chat", true);
        Assert.Equal(0, p.A.CountOpenedDataChannels());
        p.Connect();
        Assert.Equal(2, p.A.CountOpenedDataChannels());
        Assert.Equal(2, p.B.CountOpenedDataChannels());
        Assert.Equal("chat", p.B.GetDataChannelLabel(0));
        Assert.Equal("events", p.A.GetDataChannelLabel(1));

        var slice = Encoding.UTF8.GetBytes("..middle..");
        // Only the six bytes from offset 2 are sent, so B receives "middle" on index 1.
        Assert.True(p.A.Send(1, slice, 2, 6));
        Assert.True(p.B.Send(0, Encoding.UTF8.GetBytes("back"), 0, 4));
        p.Pump();
        Assert.Equal(new[] { (1, "middle") }, Pair.Received(p.B));
        Assert.Equal(new[] { (0, "back") }, Pair.Received(p.A));

        // A channel made after connecting gets the next index on both sides.
        p.A.CreateDataChannel("late", true);
        p.Pump();
        Assert.Equal("late", p.B.GetDataChannelLabel(2));
        Assert.True(p.A.Send(2, Encoding.UTF8.GetBytes("on late"), 0, 7));
        p.Pump();
        Assert.Equal(new[] { (2, "on late") }, Pair.Received(p.B));
    }

    [Fact]
    public void FailuresComeBackAsExceptionsOrFalse()
    {
        Assert.Throws<ArgumentNullException>(() => Pair.Factory.CreatePollingPeer(null, new MediaConfig(), false));
        Assert.Throws<ArgumentNullException>(() => Pair.Factory.Initialize(null));
        var p = new Pair();
        int index = 0;
        Assert.Throws<ArgumentNullException>(() => p.A.DequeueDataChannelMessage(ref index, null));
        Assert.Throws<ArgumentOutOfRangeException>(() => new PeerConfig().servers[0]);
        Assert.Throws<ArgumentOutOfRangeException>(() => new IceServer().urls[1]);

        // Before connecting no channel is open, so Send returns false rather than throwing.
        Assert.False(p.A.Send(0, new byte[1], 0, 1));
        p.Connect();
        Assert.Throws<ArgumentNullException>(() => p.A.Send(0, null, 0, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => p.A.GetDataChannelLabel(1));
        // Channel 1 does not exist here, so sending on it returns false.
        Assert.False(p.A.Send(1, new byte[1], 0, 1));
        using (var buffer = WebRtcWrap.Alloc(8))
        {
            // With nothing queued the dequeue returns false.
            Assert.False(p.B.DequeueDataChannelMessage(ref index, buffer));
        }
        // After a failure the next call goes through: no exception is left pending.
        Assert.Equal("data", p.A.GetDataChannelLabel(0));
    }
}
