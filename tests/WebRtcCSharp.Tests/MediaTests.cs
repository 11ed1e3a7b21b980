/*
 * Tests the native media path between two peers connected by Pair. Video frames pushed into named
 * input devices arrive on the other peer's remote stream, readable in several formats, and audio
 * samples pushed into input devices come out of remote streams or of an audio output device. Image
 * reads a whole frame in one format, sizing the buffer with CalculateByteSize and checking that
 * GetImageData filled it exactly.
 */
using System;
using System.Runtime.InteropServices;
using WebRtcCSharp;
using Xunit;

public class MediaTests
{
    // 2x2 RGBA32, first row at the top: red, green / blue, white.
    static readonly byte[] Picture = { 255, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255, 255, 255, 255 };

    static Pair VideoPair(string device, bool firstRowIsBottom = false)
    {
        // The video input belongs to the one shared factory and devices are known by name, so each
        // test uses its own device name.
        var input = Pair.Factory.GetVideoInput();
        input.AddDevice(device, 2, 2, 30);
        // The frame is fed before connecting, and its rotation of 90 is read back on the remote
        // side.
        Assert.True(input.UpdateFrame(device, Picture, Picture.Length, 2, 2, 90, firstRowIsBottom));
        return new Pair(new MediaConfig { video = true, videoDeviceName = device }).Connect();
    }

    static byte[] Image(IPollingMediaStream s, ImageFormat f)
    {
        var data = new byte[s.CalculateByteSize(f)];
        Assert.Equal((uint)data.Length, s.GetImageData(f, data, (uint)data.Length));
        return data;
    }

    [Fact]
    public void DeviceFramesReachTheOtherPeersRemoteStream()
    {
        var p = VideoPair("cam-a");
        Assert.Contains("cam-a", Enumerate(Pair.Factory.GetVideoDevices()));
        var remote = p.B.GetRemoteStream();
        Assert.True(remote.HasVideoTrack());
        Assert.True(remote.HasFrame());
        Assert.Equal(2, remote.GetWidth());
        Assert.Equal(2, remote.GetHeight());
        Assert.Equal(90, remote.GetRotation());
        Assert.Equal(Picture, Image(remote, ImageFormat.kABGR));

        // Freeing the current image leaves the stream without a frame until a new one arrives.
        remote.FreeCurrentImage();
        Assert.False(remote.HasFrame());
        Assert.Null(remote.GetFrame());

        // A device added again under its name, as a rebuilt feeder does, is sent from its first frame.
        var input = Pair.Factory.GetVideoInput();
        input.AddDevice("cam-a", 2, 2, 30);
        input.UpdateFrame("cam-a", Picture, Picture.Length, 2, 2, 0, false);
        p.Pump();
        Assert.True(remote.HasFrame());
    }

    [Fact]
    public void EachFormatHasItsSizeAndChannelOrder()
    {
        var remote = VideoPair("cam-formats").B.GetRemoteStream();
        // Red becomes bytes 0,0,255 under kRGB24, 0,0,255,255 under kARGB and 255,255,0,0 under
        // kBGRA, so each format names its channels in the reverse of their byte order, while kABGR
        // returns the picture's RGBA bytes unchanged.
        Assert.Equal(new byte[] { 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255 }, Image(remote, ImageFormat.kRGB24));
        Assert.Equal(new byte[] { 0, 0, 255, 255 }, Image(remote, ImageFormat.kARGB)[0..4]);
        Assert.Equal(new byte[] { 255, 255, 0, 0 }, Image(remote, ImageFormat.kBGRA)[0..4]);
        // I420 of 2x2 is 4 luma bytes plus one byte for each quarter-size chroma plane, 6 in all;
        // an unknown format has size 0, and a buffer one byte short reads nothing.
        Assert.Equal(6u, remote.CalculateByteSize(ImageFormat.kI420));
        Assert.Equal(0u, remote.CalculateByteSize(ImageFormat.kUnknown));
        Assert.Equal(0u, remote.GetImageData(ImageFormat.kUnknown, new byte[16], 16));
        Assert.Equal(0u, remote.GetImageData(ImageFormat.kABGR, new byte[15], 15));
        Assert.Throws<ArgumentNullException>(() => remote.GetImageData(ImageFormat.kABGR, null, 16));
    }

    [Fact]
    public void FlippedInputArrivesTopRowFirst()
    {
        var remote = VideoPair("cam-flip", firstRowIsBottom: true).B.GetRemoteStream();
        // With firstRowIsBottom the picture's second row, blue then white, becomes the top, so the
        // first pixel read is blue.
        Assert.Equal(new byte[] { 0, 0, 255, 255 }, Image(remote, ImageFormat.kABGR)[0..4]);
    }

    [Fact]
    public void I420OfAKnownColour()
    {
        var input = Pair.Factory.GetVideoInput();
        input.AddDevice("cam-grey", 2, 2, 30);
        var grey = new byte[16];
        // Every pixel is grey 128 with alpha 255.
        for (int i = 0; i < 16; i++) grey[i] = (byte)(i % 4 == 3 ? 255 : 128);
        input.UpdateFrame("cam-grey", grey, 16, 2, 2, 0, false);
        var remote = new Pair(new MediaConfig { video = true, videoDeviceName = "cam-grey" }).Connect().B.GetRemoteStream();
        Assert.Equal(new byte[] { 126, 126, 126, 126, 128, 128 }, Image(remote, ImageFormat.kI420));

        using (var frame = remote.GetFrame())
        {
            var planes = new byte[8];
            var pin = GCHandle.Alloc(planes, GCHandleType.Pinned);
            var at = pin.AddrOfPinnedObject();
            // Luma gets a stride of 3 for its width of 2, so bytes 2 and 5 are padding left at 0;
            // the single U byte lands at 6 and the V byte at 7.
            frame.ToBufferI420p(at, 3, at + 6, 1, at + 7, 1);
            pin.Free();
            Assert.Equal(new byte[] { 126, 126, 0, 126, 126, 0, 128, 128 }, planes);
            Assert.Throws<ArgumentNullException>(() => frame.ToBufferI420p(IntPtr.Zero, 2, at, 1, at, 1));
        }
    }

    [Fact]
    public void MutedOrRemovedSourcesPassOnNothingNew()
    {
        var input = Pair.Factory.GetVideoInput();
        var p = VideoPair("cam-mute");
        var remote = p.B.GetRemoteStream();
        remote.FreeCurrentImage();
        remote.SetMute(true);
        Assert.True(remote.IsMute());
        // A muted stream takes no new frame even though one was fed.
        input.UpdateFrame("cam-mute", Picture, Picture.Length, 2, 2, 0, false);
        p.Pump();
        Assert.False(remote.HasFrame());

        remote.SetMute(false);
        input.RemoveDevice("cam-mute");
        Assert.DoesNotContain("cam-mute", Enumerate(Pair.Factory.GetVideoDevices()));
        // Once the device is removed, feeding it fails and nothing more reaches the peer.
        Assert.False(input.UpdateFrame("cam-mute", Picture, Picture.Length, 2, 2, 0, false));
        p.Pump();
        Assert.False(remote.HasFrame());
    }

    [Fact]
    public void StreamsFromTheFactoryReplaceAPeersLocalMedia()
    {
        var input = Pair.Factory.GetVideoInput();
        input.AddDevice("cam-stream", 2, 2, 30);
        input.UpdateFrame("cam-stream", Picture, Picture.Length, 2, 2, 0, false);
        var p = new Pair().Connect();
        var stream = Pair.Factory.CreatePollingMediaStream(new MediaConfig { video = true, videoDeviceName = "cam-stream" }, new AudioOptions { echo_cancellation = true });
        // The stream made by the factory replaces A's local media after connecting, and its frame
        // reaches B on the next pump.
        p.A.ReplaceLocalStream(stream);
        p.Pump();
        Assert.True(p.B.GetRemoteStream().HasFrame());
    }

    [Fact]
    public void AudioSamplesArriveScaledByVolumeAndStopWhenRecordingIsNotAllowed()
    {
        var audio = Pair.Factory.GetAudioInput();
        audio.AddDevice("mic");
        // Fed before the call: not part of it.
        audio.UpdateFrame("mic", 48000, 1, new short[] { 9 }, 1);
        var p = new Pair(new MediaConfig { audio = true, audioDeviceName = "mic" }).Connect();
        // UpdateFrame returns the number of samples taken: 4 here, two stereo frames, which the
        // remote volume of 0.5 halves.
        Assert.Equal(4, audio.UpdateFrame("mic", 48000, 2, new short[] { 100, -100, 200, -200 }, 4));
        p.Pump();
        var remote = p.B.GetRemoteStream();
        Assert.True(remote.HasAudioTrack());
        remote.SetVolume(0.5);
        using (var frames = remote.DequeueAudioFrames())
        {
            Assert.Equal(2u, frames.GetNumberOfChannels());
            Assert.Equal(2u, frames.GetNumberOfFrames());
            Assert.Equal(48000, frames.GetSampleRate());
            var data = new short[frames.GetArrayLength()];
            Assert.True(frames.GetData(data, (uint)data.Length));
            Assert.Equal(new short[] { 50, -50, 100, -100 }, data);
            // A buffer shorter than the frame data is refused.
            Assert.False(frames.GetData(new short[1], 1));
        }
        // Dequeuing hands over everything queued, so a second call returns null.
        Assert.Null(remote.DequeueAudioFrames());

        var manager = Pair.Factory.GetAudioManager();
        // Samples fed while recording is not allowed are dropped, not held back: after it is
        // allowed again only the next two-sample frame arrives.
        manager.SetAllowRecording(false);
        audio.UpdateFrame("mic", 48000, 2, new short[] { 1, 1 }, 2);
        p.Pump();
        manager.SetAllowRecording(true);
        Assert.Null(remote.DequeueAudioFrames());
        audio.UpdateFrame("mic", 48000, 2, new short[] { 2, 2 }, 2);
        p.Pump();
        Assert.Equal(1u, remote.DequeueAudioFrames().GetNumberOfFrames());
        Assert.Null(remote.DequeueAudioFrames());
        audio.RemoveDevice("mic");
        // A removed device answers -1.
        Assert.Equal(-1, audio.UpdateFrame("mic", 48000, 1, new short[1], 1));
    }

    [Fact]
    public void AudioOutputQueuesEachPeersAudioUnderItsIdentity()
    {
        var audio = Pair.Factory.GetAudioInput();
        audio.AddDevice("mic-out");
        var output = Pair.Factory.GetAudioOutput();
        int id = output.AddDevice("speaker");
        var config = new PeerConfig { identity = new PeerIdentity { groupId = 3, peerId = 7 } };
        var p = new Pair(new MediaConfig { audio = true, audioDeviceName = "mic-out" })
        {
            B = Pair.Factory.CreatePollingPeer(config, new MediaConfig { audioOutputDevice = "speaker" }, false)
        }.Connect();
        audio.UpdateFrame("mic-out", 16000, 1, new short[] { 5, 6, 7 }, 3);
        audio.UpdateFrame("mic-out", 8000, 2, new short[] { 10, 20, 30, 40 }, 4);
        p.Pump();
        output.Update();

        var ids = output.GetTrackIdentity(id);
        Assert.Equal(1, ids.Count);
        Assert.Equal(3, ids[0].groupId);
        Assert.Equal(7, ids[0].peerId);
        // Samples come out at the asked rate and channel count: nearest sample, channels mixed.
        var buffer = new short[8];
        // The queue holds 5, 6, 7 at 16 kHz mono and two stereo frames at 8 kHz; mixed to mono
        // they are 15 and 35, and doubled to 16 kHz by nearest sample they make 7 samples in all.
        // Asking for 8 returns 0 and takes nothing, so all 7 are still there for the next call.
        Assert.Equal(0, output.DequeueAudioSamples(id, 3, 8, 16000, 1, buffer, 8));
        Assert.Equal(7, output.DequeueAudioSamples(id, 3, 7, 16000, 1, buffer, 8));
        Assert.Equal(new short[] { 5, 6, 7, 15, 15, 35, 35 }, buffer[0..7]);
        // id + 1 names no added output device.
        Assert.Throws<ArgumentOutOfRangeException>(() => output.GetTrackIdentity(id + 1));
    }

    static System.Collections.Generic.List<string> Enumerate(StringVector v)
    {
        var list = new System.Collections.Generic.List<string>();
        for (int i = 0; i < v.Count; i++) list.Add(v[i]);
        return list;
    }
}
