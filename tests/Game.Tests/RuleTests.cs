/*
 * Exercises the building blocks without a server: the PeerProtocol message builders and parsers,
 * the binary SensorNetworkFrame serializer and its refusal of damaged input, and
 * RemoteBufferManager's latest-wins sensor slot and video copy. EngineLoop is reset before and
 * after each test so no state carries between them.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on, without a server.</summary>
public class RuleTests : IDisposable
{
    public RuleTests() => EngineLoop.Reset();

    public void Dispose() => EngineLoop.Reset();

    [Fact]
    public void PeerProtocolBuildsAndParsesEachMessage()
    {
        Assert.True(PeerProtocol.TryParsePing(PeerProtocol.BuildPing(7), out int id) && id == 7);
        Assert.False(PeerProtocol.TryParsePing("PING_x", out _));
        Assert.True(PeerProtocol.IsLeave(PeerProtocol.BuildLeave()));
        Assert.False(PeerProtocol.IsLeave("LEAVE "));
        Assert.True(PeerProtocol.TryParseScene(PeerProtocol.BuildScene("Web"), out var scene) && scene == "Web");
        Assert.False(PeerProtocol.TryParseScene("SCN:", out _));
        Assert.True(PeerProtocol.TryParseComputeMode(PeerProtocol.BuildComputeMode(ComputeMode.Cloud), out var mode) && mode == ComputeMode.Cloud);
        // The compute mode also parses from its numeric value, where 1 is Cloud, but the name is
        // matched case-sensitively.
        Assert.True(PeerProtocol.TryParseComputeMode("CM:1", out mode) && mode == ComputeMode.Cloud);
        Assert.False(PeerProtocol.TryParseComputeMode("CM:cloud", out _));
        // Arguments may hold colons; stripping the prefix returns the function name and arguments
        // joined as f:a:b.
        Assert.True(PeerProtocol.TryStripRpcPrefix(PeerProtocol.BuildRpc("f", "a:b"), out var rpc) && rpc == "f:a:b");
        Assert.Equal("RPC:f", PeerProtocol.BuildRpc("f", null));
        Assert.False(PeerProtocol.TryStripRpcPrefix("rpc:f", out _));

        // A zero fourth value is left out of the message, while parsing fills an unreadable fourth
        // field with 0; fewer than three numbers, or a non-number among them, fails.
        Assert.Equal("SET:1280:720:30", PeerProtocol.BuildSetStream(1280, 720, 30, 0));
        Assert.True(PeerProtocol.TryParseSetStream("SET:1280:720:30:60", out int w, out int h, out int fps, out int app));
        Assert.Equal((1280, 720, 30, 60), (w, h, fps, app));
        Assert.True(PeerProtocol.TryParseSetStream("SET:1:2:3:x", out _, out _, out _, out app) && app == 0);
        Assert.False(PeerProtocol.TryParseSetStream("SET:1:2", out _, out _, out _, out _));
        Assert.False(PeerProtocol.TryParseSetStream("SET:a:2:3", out _, out _, out _, out _));
    }

    static SensorNetworkFrame Frame() => new SensorNetworkFrame
    {
        frameId = 9,
        rbAnchors = new[] { new Vector2(1, 2) },
        sensorValues = new[] { new SensorValueFrame { index = 1, displayValue = 2.5f, prefixIndex = 3 } },
        rigidBodyArrows = new[] { new ArrowFrame { index = 4, center = new Vector2(5, 6), hatSize = 7, visible = true, unit = null } },
        rigidBodyLabels = new[] { new LabelFrame { index = 8, center = new Vector2(9, 10), visible = true } },
    };

    [Fact]
    public void SensorFramesRoundTripAndBadDataIsRefused()
    {
        var bytes = SensorNetworkFrameSerializer.Serialize(Frame());
        Assert.True(SensorNetworkFrameSerializer.TryDeserialize(bytes, out var back));
        Assert.Equal(9, back.frameId);
        Assert.Equal(2f, back.rbAnchors[0].y);
        Assert.Equal(2.5f, back.sensorValues[0].displayValue);
        // A null unit comes back as an empty string, and an empty frame's arrays come back empty
        // rather than null.
        Assert.Equal((6f, 7f, true, ""), (back.rigidBodyArrows[0].center.y, back.rigidBodyArrows[0].hatSize, back.rigidBodyArrows[0].visible, back.rigidBodyArrows[0].unit));
        Assert.Equal(10f, back.rigidBodyLabels[0].center.y);
        Assert.Empty(SensorNetworkFrameSerializer.TryDeserialize(SensorNetworkFrameSerializer.Serialize(new SensorNetworkFrame()), out back) ? back.rbAnchors : null);

        var wrongMagic = (byte[])bytes.Clone();
        wrongMagic[0] ^= 1;
        var wrongVersion = (byte[])bytes.Clone();
        wrongVersion[4] = 2;
        var oversized = (byte[])bytes.Clone();
        // Writes 1000 over the four bytes at offset 9; like a flipped first byte, a changed byte
        // 4, a truncated copy, no bytes or null, this must be refused with the out frame left at
        // its default.
        BitConverter.GetBytes(1000).CopyTo(oversized, 9);
        foreach (var bad in new[] { wrongMagic, wrongVersion, bytes[..20], oversized, new byte[0], null })
        {
            Assert.False(SensorNetworkFrameSerializer.TryDeserialize(bad, out var f));
            Assert.Equal(0, f.frameId);
        }
    }

    [Fact]
    public void RemoteBufferKeepsTheLatestSensorFrameAndPacesVideoByFps()
    {
        var buffer = new RemoteBufferManager();
        // With nothing pushed, GetSensorFrame hands back the fallback it is given; after pushes
        // only the last frame is kept.
        Assert.Equal(5, buffer.GetSensorFrame(new SensorNetworkFrame { frameId = 5 }).frameId);
        buffer.PushSensorFrame(new SensorNetworkFrame { frameId = 1 });
        buffer.PushSensorFrame(new SensorNetworkFrame { frameId = 2 });
        Assert.Equal(2, buffer.GetSensorFrame(default).frameId);

        Assert.Null(buffer.GetVideoFrame());
        var source = new RenderTexture(2, 2, 0);
        source.Create();
        buffer.PushVideoFrame(source);
        var shown = buffer.GetVideoFrame();
        // The buffer keeps its own texture copy instead of the pushed RenderTexture.
        Assert.NotSame(source, shown);
        Assert.Equal(2, shown.width);

        // Paced playback shows the buffer's own copy; a new size replaces the slot's texture.
        buffer.ConfigureVideoPlayback(10f);
        var bigger = new RenderTexture(4, 4, 0);
        bigger.Create();
        buffer.PushVideoFrame(bigger);
        Assert.Equal(4, buffer.GetVideoFrame().width);
        Assert.False(shown.IsCreated());
    }
}
