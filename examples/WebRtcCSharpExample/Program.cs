/*
 * Exercises the WebRtcCSharp wrapper in a single process. A factory gets a virtual camera fed one
 * fixed 2x2 frame, and two polling peers exchange signalling only through Pump, because neither
 * talks to the other directly. Alice opens a data channel, messages go both ways and are read back
 * with Print, and bob's received picture is fetched in two pixel layouts. A final close is pumped
 * across so bob's resulting state can be printed.
 */
using System;
using System.Text;
using WebRtcCSharp;

/// <summary>
/// Two peers of one factory: this program carries their signalling messages, opens a data channel,
/// passes a few messages each way and a small device picture from one to the other.
/// </summary>
public static class Program
{
    /// <summary>
    /// The delegate is kept in a static field so it stays referenced for the whole run.
    /// ResetLogCallback at the end detaches it.
    /// </summary>
    static readonly LogCallback Log = msg => Console.WriteLine("log: " + msg);

    public static void Main()
    {
        WebRtcWrap.SetLogCallback(Log, LoggingSeverity.LS_INFO);
        Console.WriteLine("version: " + WebRtcWrap.GetVersion() + " / " + WebRtcWrap.GetWebRtcVersion());

        var factory = PeerFactory.Create();
        factory.Initialize(new PeerFactoryConfig());

        var video = factory.GetVideoInput();
        video.AddDevice("camera", 2, 2, 30);
        // A 2x2 picture: red, green / blue, white, RGBA32 with the first row at the top.
        var pixels = new byte[] { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 255 };
        video.UpdateFrame("camera", pixels, pixels.Length, 2, 2, 0, false);

        var sendMedia = new MediaConfig { video = true, videoDeviceName = "camera" };
        var alice = factory.CreatePollingPeer(new PeerConfig(), sendMedia, false);
        var bob = factory.CreatePollingPeer(new PeerConfig(), new MediaConfig(), false);
        // Only alice creates a channel, the reliable "chat" one, so it is channel 0 on both sides.
        // That is why the sends and bob's label lookup use index 0.
        alice.CreateDataChannel("chat", true);
        alice.CreateOffer();
        Pump(alice, bob);
        Console.WriteLine("states: " + alice.GetConnectionState() + " / " + bob.GetConnectionState());
        Console.WriteLine("channel 0: " + bob.GetDataChannelLabel(0));

        alice.Send(0, Encoding.UTF8.GetBytes("hello bob"), 0, 9);
        var larger = Encoding.UTF8.GetBytes("xxhi from a slicexx");
        // Sends a slice of the array at offset 2 with length 15, which is "hi from a slice"
        // without the surrounding xx.
        alice.Send(0, larger, 2, 15);
        bob.Send(0, Encoding.UTF8.GetBytes("hello alice"), 0, 11);
        Pump(alice, bob);
        Print("bob", bob);
        Print("alice", alice);

        var remote = bob.GetRemoteStream();
        Console.WriteLine("picture: " + remote.GetWidth() + "x" + remote.GetHeight());
        // Each buffer is sized by the stream for its format. The two formats give the bytes in the
        // orders the variables are named after, so the two printed first pixels show one colour in
        // two byte orders.
        var rgba = new byte[remote.CalculateByteSize(ImageFormat.kABGR)];
        remote.GetImageData(ImageFormat.kABGR, rgba, (uint)rgba.Length);
        var bgra = new byte[remote.CalculateByteSize(ImageFormat.kARGB)];
        remote.GetImageData(ImageFormat.kARGB, bgra, (uint)bgra.Length);
        Console.WriteLine("pixel (0,0) in kABGR: " + BitConverter.ToString(rgba, 0, 4) + ", in kARGB: " + BitConverter.ToString(bgra, 0, 4));

        alice.Close();
        // The close reaches bob only after the close signalling has been pumped across.
        Pump(alice, bob);
        Console.WriteLine("after close: " + bob.GetConnectionState());
        WebRtcWrap.ResetLogCallback();
    }

    /// <summary>
    /// Carries every queued signalling message across until neither peer has one left.
    /// </summary>
    static void Pump(PollingPeer a, PollingPeer b)
    {
        // Runs exactly ten rounds rather than stopping when both peers are idle. Each round
        // updates both peers and then forwards every queued message each way, so a reply created
        // in one round is carried in a later one.
        for (int i = 0; i < 10; i++)
        {
            a.Update();
            b.Update();
            while (a.HasSignalingMessage()) b.AddSignalingMessage(a.DequeueSignalingMessage());
            while (b.HasSignalingMessage()) a.AddSignalingMessage(b.DequeueSignalingMessage());
        }
    }

    static void Print(string name, PollingPeer peer)
    {
        // The call sets index to the channel of the message it just dequeued, and the label lookup
        // below uses it.
        int index = -1;
        // One 1024-byte buffer is reused for every message. After each dequeue, size() gives that
        // message's length, which sets how many bytes are copied out.
        var buffer = WebRtcWrap.Alloc(1024);
        while (peer.DequeueDataChannelMessage(ref index, buffer))
        {
            var bytes = new byte[buffer.size()];
            WebRtcWrap.Copy(buffer, bytes, (uint)bytes.Length);
            Console.WriteLine(name + " got on " + peer.GetDataChannelLabel(index) + ": " + Encoding.UTF8.GetString(bytes));
        }
    }
}
