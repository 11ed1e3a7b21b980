/*
 * Covers the user peer against a real host: claim retries with growing waits until a host appears,
 * connecting and sending LEAVE on quit, and manual reconnects when auto-retry is off. It also
 * covers applying the host's stream settings and echoing pings, rebuilding a stalled call and its
 * video feeder, and repeated claims of a registered host that never answers.
 */
using System.Linq;
using Byn.Awrtc;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class UserTests : GameTest
{
    [Fact]
    public void UserRetriesWithAGrowingWaitThenConnectsAndLeaves()
    {
        var coms = Build(PeerRole.User).GetComponent<ComsManager>();
        Wait(14f);
        // The wait is the last word of each attempt log line; it doubles from 1 s and stays at 4
        // s, so 1 + 2 + 4 + 4 = 11 s of waits fit in the 14 s stepped.
        var waits = Logs.Where(l => l.StartsWith("[UserPeer] Attempt")).Select(l => l.Split(' ').Last()).Take(4);
        Assert.Equal(new[] { "1s", "2s", "4s", "4s" }, waits);

        var host = Host();
        Wait(5f);
        Assert.True(Run(() => host.Has(CallEventType.CallAccepted) && coms.userPeer.IsConnected));
        // The claim that went through ends the retrying: the call is not replaced.
        Wait(2f);
        Assert.False(host.Has(CallEventType.CallEnded));
        // While the user holds the room no other claim succeeds; after its LEAVE the room can be
        // claimed again.
        Assert.Null(ClaimRoom());

        Application.Quit();
        Assert.True(Run(() => EngineLoop.HasQuit));
        // The host's call is updated by hand, up to 100 times with 20 ms sleeps, until the user's
        // LEAVE arrives.
        for (int i = 0; i < 100 && !host.Messages.Contains("LEAVE"); i++)
        {
            host.Call.Update();
            System.Threading.Thread.Sleep(20);
        }
        Assert.Contains("LEAVE", host.Messages);
        Assert.NotNull(ClaimRoom());
    }

    [Fact]
    public void WithoutAutoRetryAFailedCallRaisesOnFailedToConnectAndAttemptToConnectStartsAgain()
    {
        // The host registers before the user starts but nothing answers yet, so the first call
        // fails; the same registration is then given to the host built later.
        var registration = Post("/host/register");
        bool failed = false;
        var coms = Build(PeerRole.User, go =>
        {
            var peer = go.GetComponent<UserPeer>();
            SetField(peer, "autoRetry", false);
            Field<UnityEvent>(peer, "OnFailedToConnect").AddListener(() => failed = true);
        }).GetComponent<ComsManager>();
        Assert.True(Run(() => failed));

        var host = Host(registration: registration);
        coms.userPeer.AttemptToConnect();
        Assert.True(Run(() => host.Has(CallEventType.CallAccepted) && coms.userPeer.IsConnected));
    }

    [Fact]
    public void UserTakesTheHostsStreamSettingsAndAnswersIt()
    {
        var go = Build(PeerRole.User);
        var coms = go.GetComponent<ComsManager>();
        AdditiveSceneManager.Instance.LoadAdditive("Web");
        // Before a connection the request is refused; once connected it is sent to the host as
        // RES_DOWN.
        Assert.False(coms.userPeer.TryRequestResolutionScaleDecrease("test"));
        var host = Host();
        Assert.True(Run(() => coms.userPeer.IsConnected));

        Assert.True(Run(() => host.Messages.Contains("CM:Cloud") && host.Messages.Contains("SCN:Web")));
        host.Call.Send("SET:320:180:15:30");
        host.Call.Send("PING_5");
        Assert.True(coms.userPeer.TryRequestResolutionScaleDecrease("test"));
        Assert.True(Run(() => host.Messages.Contains("PING_5") && host.Messages.Contains("RES_DOWN")));
        var s = coms.userPeer.streamingSettings.streaming;
        Assert.Equal((320, 180, 15), (s.width, s.height, s.fps));
        // The fourth SET value becomes both the application's and the main program's target frame
        // rate.
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(30, ProgramManager.Instance.main.TargetFrameRate);

        // Too large for a texture, or without a size: ignored.
        host.Call.Send("SET:99999:180:15");
        host.Call.Send("SET:0:180:15");
        host.Call.Send("SET:320:180:x");
        host.Call.Send("RPC:none");
        Assert.True(Run(() => Logs.Contains("[RemoteFunctionReceiver] No handler for none")));
        // Width stays 320: none of the bad SET messages changed the settings.
        Assert.Equal(320, coms.userPeer.streamingSettings.streaming.width);
    }

    [Fact]
    public void AStalledCallIsRebuiltAndAFailedConfigurationRebuildsTheFeeder()
    {
        var coms = Build(PeerRole.User).GetComponent<ComsManager>();
        var host = Host("stall_cam");
        Assert.True(Run(() => host.Has(CallEventType.CallAccepted)));
        host.Show(10, 20, 30);
        Assert.True(Run(() => coms.remoteBufferManager.GetVideoFrame() != null));

        // The user's video device goes away, so the rebuilt call fails to configure at first.
        Byn.Awrtc.Unity.UnityCallFactory.Instance.VideoInput.RemoveDevice("userpeer_unity_texture");
        // Stepping 11 s lets the user detect the stalled call; the second CallAccepted is the
        // rebuilt call, and the device list shows the feeder re-added its texture device.
        Wait(11f);
        Assert.Contains("Call stalled. Trying to recreate call", Logs);
        Assert.True(Run(() => host.Count(CallEventType.CallAccepted) == 2));
        using (var devices = WebRtcCSharp.PeerFactory.Create().GetVideoDevices())
        {
            Assert.Contains("userpeer_unity_texture", Enumerable.Range(0, devices.Count).Select(i => devices[i]));
        }
    }

    [Fact]
    public void AClaimedHostWithNoListenerIsClaimedAgain()
    {
        Post("/host/register");
        Build(PeerRole.User);
        Assert.True(Run(() => Logs.Any(l => l.Contains("failed: ConnectionFailed"))));
        Assert.True(Run(() =>
        {
            // The clock is advanced 0.1 s at a time so the user keeps reclaiming the host, each
            // claim failing again.
            EngineLoop.StepClock(0.1f);
            return Logs.Count(l => l.Contains("failed: ConnectionFailed")) >= 3;
        }));
    }
}
