/*
 * Builds two polling peers on one shared, initialized factory and connects them by carrying each
 * side's signalling messages to the other. Received drains a peer's data channel messages as pairs
 * of channel index and UTF-8 text.
 */
using System.Collections.Generic;
using System.Text;
using WebRtcCSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Two peers of one factory whose signalling messages the test carries across, as an application
/// would through its signalling server.
/// </summary>
public sealed class Pair
{
    public static readonly PeerFactory Factory = CreateFactory();
    public PollingPeer A, B;

    static PeerFactory CreateFactory()
    {
        var f = PeerFactory.Create();
        f.Initialize(new PeerFactoryConfig());
        return f;
    }

    public Pair(MediaConfig a = null, MediaConfig b = null, string channel = "data")
    {
        A = Factory.CreatePollingPeer(new PeerConfig(), a ?? new MediaConfig(), false);
        B = Factory.CreatePollingPeer(new PeerConfig(), b ?? new MediaConfig(), false);
        // Only A opens the channel, and a null name leaves the pair without one.
        if (channel != null) A.CreateDataChannel(channel, true);
    }

    public Pair Connect()
    {
        A.CreateOffer();
        Pump();
        return this;
    }

    public void Pump()
    {
        // Each round updates both peers, then moves every queued signalling message across in each
        // direction; four rounds are what these tests rely on.
        for (int i = 0; i < 4; i++)
        {
            A.Update();
            B.Update();
            while (A.HasSignalingMessage()) B.AddSignalingMessage(A.DequeueSignalingMessage());
            while (B.HasSignalingMessage()) A.AddSignalingMessage(B.DequeueSignalingMessage());
        }
    }

    public static List<(int, string)> Received(PollingPeer peer)
    {
        var got = new List<(int, string)>();
        // DequeueDataChannelMessage sets index to the channel each message came in on, and the
        // reused buffer's size gives that message's length.
        int index = -1;
        using (var buffer = WebRtcWrap.Alloc(256))
        {
            while (peer.DequeueDataChannelMessage(ref index, buffer))
            {
                var bytes = new byte[buffer.size()];
                WebRtcWrap.Copy(buffer, bytes, (uint)bytes.Length);
                got.Add((index, Encoding.UTF8.GetString(bytes)));
            }
        }
        return got;
    }
}
