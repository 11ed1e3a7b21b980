/*
 * Runs the game end to end over a live call. A host captures its scene and streams it to a
 * connected user, and a user shows the frames a host sends and stores its sensor frames.
 * Conditional components destroy or disable objects when role and compute mode match.
 */
using System.Linq;
using Byn.Awrtc;
using UnityEngine;
using Xunit;

/// <summary>The parts that the game hands on to each other.</summary>
public class JoinTests : GameTest
{
    [Fact]
    public void TheHostStreamsWhatItCaptures()
    {
        var user = ConnectUser(Build(PeerRole.Host).GetComponent<ComsManager>());
        user.Call.Send("CM:Cloud");
        user.Call.Send("SCN:Web");

        FrameUpdateEventArgs frame = null;
        // The frame is 160x90 RGBA, so the centre pixel (80, 45) starts at byte (45 * 160 + 80) *
        // 4; the +1 picks its green channel, and waiting for 200 there skips frames that do not
        // yet show the expected scene.
        Assert.True(Run(() => (frame = user.Events.OfType<FrameUpdateEventArgs>().LastOrDefault(f => f.Frame.Buffer?.Length == 160 * 90 * 4 && f.Frame.Buffer[(45 * 160 + 80) * 4 + 1] == 200)) != null));
        Assert.NotNull(Object.FindFirstObjectByType<FullGameViewCapture>());
        var px = frame.Frame.Buffer;
        // Pixels at column 5 of rows 5 and 85 sample the top and bottom of that frame; only their
        // RGB bytes are compared.
        Assert.Equal(new byte[] { 220, 30, 30 }, px.Skip((5 * 160 + 5) * 4).Take(3));
        Assert.Equal(new byte[] { 30, 30, 220 }, px.Skip((85 * 160 + 5) * 4).Take(3));
    }

    [Fact]
    public void FramesSentToTheUserReachItsScreen()
    {
        var coms = Build(PeerRole.User).GetComponent<ComsManager>();
        var host = Host("view_cam");
        Assert.True(Run(() => host.Has(CallEventType.CallAccepted)));
        host.Show(10, 200, 90);
        // Waiting on the red channel of the centre pixel shows the sent colour reached the screen;
        // the corner check then covers all four bytes, alpha 255 included.
        Assert.True(Run(() => Pixel(EngineLoop.Screen, 80, 45)[0] == 10));
        Assert.Equal(new byte[] { 10, 200, 90, 255 }, Pixel(EngineLoop.Screen, 3, 3));
        Assert.NotNull(Object.FindFirstObjectByType<StreamView>().streamTexture);

        // A sensor frame sent as bytes is read back from the shared buffer.
        host.Call.Send(SensorNetworkFrameSerializer.Serialize(new SensorNetworkFrame { frameId = 7 }));
        Assert.True(Run(() => coms.remoteBufferManager.GetSensorFrame(default).frameId == 7));
    }

    [Fact]
    public void ConditionalsActOnceOnAMatchOnly()
    {
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        var selfHost = new GameObject("self host");
        var destroyOnHost = selfHost.AddComponent<ConditionalDestroy>();
        destroyOnHost.useSelfContext = true;
        destroyOnHost.role = PeerRole.Host;
        destroyOnHost.checkComputeMode = false;
        var keep = new GameObject("self user").AddComponent<ConditionalDestroy>();
        keep.useSelfContext = true;
        keep.role = PeerRole.User;
        keep.checkComputeMode = false;

        var target = new GameObject("target").AddComponent<NotificationManager>();
        var other = new GameObject("other").AddComponent<NotificationManager>();
        var disableForCloudUser = new GameObject("remote all").AddComponent<ConditionalDisable>();
        disableForCloudUser.role = PeerRole.User;
        disableForCloudUser.computeMode = ComputeMode.Cloud;
        disableForCloudUser.componentsToDisable = new Behaviour[] { target };
        var anyHost = new GameObject("remote any").AddComponent<ConditionalDisable>();
        anyHost.triggerRequirement = ConditionalTriggerRequirement.Any;
        anyHost.role = PeerRole.Host;
        anyHost.computeMode = ComputeMode.Unknown;
        anyHost.componentsToDisable = new Behaviour[] { other };

        EngineLoop.RunFrame();
        // A destroyed Unity object compares false, so this checks that the host-role object
        // removed itself while the user-role one stayed.
        Assert.False(selfHost);
        Assert.True(keep);
        Assert.True(target.enabled);

        coms.SetUserComputeModeFromPeer(ComputeMode.Cloud);
        EngineLoop.RunFrame();
        Assert.False(target.enabled);
        Assert.True(other.enabled);

        target.enabled = true;
        EngineLoop.RunFrame();
        // The re-enabled component is not disabled again on the next frame: the conditional acts
        // once.
        Assert.True(target.enabled);
    }
}
