using System.Collections;
using System.Linq;
using Byn.Awrtc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests : GameTest
{
    [Fact]
    public void HostRegistersListensAndUnregistersWhenTheAppQuits()
    {
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        string room = null;
        Assert.True(Run(() => (room = ClaimRoom()) != null));
        var user = CallRoom(room);
        Assert.True(Run(() => coms.hostPeer.IsConnected));

        user.Call.Dispose();
        Assert.True(Run(() => EngineLoop.HasQuit));
        Assert.Contains("[HostPeer] User disconnected. Quitting app.", Logs);
        Post("/user/leave", "{\"room\":\"" + room + "\"}");
        Assert.Null(ClaimRoom());
    }

    [Fact]
    public void RegisteringAgainWithTheHostKeyKeepsTheRoom()
    {
        var first = Build(PeerRole.Host);
        string room = null;
        Assert.True(Run(() => (room = ClaimRoom()) != null));
        Post("/user/leave", "{\"room\":\"" + room + "\"}");
        first.SetActive(false);
        Object.Destroy(first);

        Build(PeerRole.Host);
        string again = null;
        Assert.True(Run(() => (again = ClaimRoom()) != null));
        Assert.Equal(room, again);
    }

    [Fact]
    public void OnConnectTheHostSendsItsStreamSettings()
    {
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        var user = ConnectUser(coms);
        Assert.True(Run(() => user.Messages.Contains("SET:160:90:10:10")));

        // The bitrate reaches the media config clamped to 100..20000 kbit/s, 0 meaning unset.
        var media = Field<Byn.Awrtc.MediaConfig>(coms.hostPeer, "_media");
        foreach (var (set, expected) in new[] { (50, 100), (50000, 20000), (0, 0), (800, 800) })
        {
            coms.hostPeer.streamingSettings.streaming.birateKbits = set;
            EngineLoop.RunFrame();
            Assert.Equal(expected, media.VideoBitrateKbits);
        }
    }

    [Fact]
    public void ResolutionDownAppliesTheNextValidStepOnly()
    {
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        var user = ConnectUser(coms);
        var pm = ProgramManager.Instance;

        // A picture red on the left and green on the right: a frame read back at the old size
        // and sent under the new one would show green at the left edge of its second row.
        var picture = new byte[160 * 90 * 4];
        for (int i = 0; i < 160 * 90; i++) { picture[i * 4 + (i % 160 < 80 ? 0 : 1)] = 255; picture[i * 4 + 3] = 255; }
        var source = new Texture2D(160, 90);
        source.LoadRawTextureData(picture);
        Graphics.Blit(source, coms.hostPeer.inputTexture);

        // The Player's host steps down to 3/4 and then 1/2 of its resolution.
        user.Call.Send("RES_DOWN");
        Assert.True(Run(() => user.Messages.Contains("SET:120:67:15:15")));
        Assert.Equal(120, pm.main.renderTexture.width);
        Assert.Equal(15, Application.targetFrameRate);
        Assert.Equal("ResolutionTip", pm.notificationManager.CurrentNotification);
        user.Call.Send("RES_DOWN");
        Assert.True(Run(() => user.Messages.Contains("SET:80:45:15:15")));

        // No steps left: nothing changes.
        user.Call.Send("RES_DOWN");
        Wait(1f);
        Assert.Single(user.Messages, m => m.StartsWith("SET:80"));
        Assert.DoesNotContain(user.Events.OfType<FrameUpdateEventArgs>(),
            f => !f.Frame.Buffer.Take(4).SequenceEqual(f.Frame.Buffer.Skip(f.Frame.Width * 4).Take(4)));

        // A step whose stream fps is not in Main.FpsSteps stops there.
        var steps = coms.hostPeer.streamingSettings.VideoDowngradeOrder;
        coms.hostPeer.streamingSettings.VideoDowngradeOrder = steps.Append(new QualityConfig { streamFps = 25, resolutionScale = 0.25f }).ToArray();
        user.Call.Send("RES_DOWN");
        Assert.True(Run(() => Logs.Contains("QualityConfig streamFps 25 is not in Main.FpsSteps.")));
        Assert.Equal(80, pm.ResolutionInt2.x);
    }

    [Fact]
    public void HostPingsAndLogsTheRoundTrip()
    {
        var coms = Build(PeerRole.Host, go => SetField(go.GetComponent<HostPeer>(), "pingIntervalSeconds", 1f)).GetComponent<ComsManager>();
        var user = ConnectUser(coms);
        string ping = null;
        Assert.True(Run(() => (ping = user.Messages.FirstOrDefault(m => m.StartsWith("PING_"))) != null));
        user.Call.Send(ping);
        Assert.True(Run(() => Logs.Any(l => l.StartsWith("Ping: ") && l.EndsWith(" ms"))));
        user.Call.Send("PING_x");
        user.Call.Send("PING_-1");
        Assert.True(Run(() => Logs.Contains("[HostPeer] Received ping echo for id -1 but no matching pending ping.")));
    }

    [Fact]
    public void CommandsFromTheUserReachTheGame()
    {
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        string got = null;
        RemoteFunctionReceiver.Instance.Register("add", args => got = args);
        var user = ConnectUser(coms);

        user.Call.Send("CM:Cloud");
        user.Call.Send("SCN:Level1");
        user.Call.Send("RPC:add:2:3");
        user.Call.Send("VI:Horizontal:0.5");
        Assert.True(Run(() => got != null && SceneManager.GetActiveScene().name == "Level1"));
        Assert.Equal(ComputeMode.Cloud, coms.userComputeModeFromPeer);
        Assert.Equal("2:3", got);
        Assert.Equal(0.5f, VirtualInput.GetValue("Horizontal"));

        // Bytes that are not a sensor frame are read as a command.
        user.Call.Send(System.Text.Encoding.UTF8.GetBytes("RPC:add:4"));
        Assert.True(Run(() => got == "4"));

        user.Call.Send("LEAVE");
        Assert.True(Run(() => EngineLoop.HasQuit));
    }

    [Fact]
    public void HostSendsApplicationDataOfEachKind()
    {
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        var user = ConnectUser(coms);
        var host = coms.hostPeer;
        host.SendData("hello");
        host.SendData(42);
        host.SendData(new byte[] { 1, 2, 3 });
        host.SendData(new BitArray(new[] { true, false, false, false, false, false, false, false, true }));
        Assert.True(Run(() => user.Data.Count == 3 && user.Messages.Contains("hello")));
        Assert.Equal(new byte[] { 42, 0, 0, 0 }, user.Data[0]);
        Assert.Equal(new byte[] { 1, 2, 3 }, user.Data[1]);
        Assert.Equal(new byte[] { 1, 1 }, user.Data[2]);
    }

    [Fact]
    public void GuardReturnsToCoreWhenNoUserComesAndWaitsAfreshInCore()
    {
        Build(PeerRole.Host);
        AdditiveSceneManager.Instance.LoadAdditive("Web");
        Assert.Equal("Web", SceneManager.GetActiveScene().name);
        Wait(30f);
        Assert.Equal("Web", SceneManager.GetActiveScene().name);
        Wait(31f);
        Assert.Equal("Core", SceneManager.GetActiveScene().name);

        AdditiveSceneManager.Instance.LoadAdditive("Web");
        Wait(30f);
        Assert.Equal("Web", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void FailedListenIsRetriedUntilTheRoomIsFree()
    {
        var squatter = NewRemote();
        squatter.Call.Listen("room-1");
        Assert.True(Run(() => squatter.Has(CallEventType.WaitForIncomingCall)));
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        Assert.True(Run(() => Field<string>(coms.hostPeer, "room") == "room-1"));
        Wait(2f);
        squatter.Call.Dispose();
        Wait(8f);

        // A user that connects during a wait keeps its call when the wait ends.
        var user = CallRoom("room-1");
        Wait(8f);
        Assert.False(user.Has(CallEventType.CallEnded));
    }
}
