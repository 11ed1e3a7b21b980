/*
 * Runs one peer of a streaming setup from the command line. Main checks for a role of host or user
 * and a server URL. It has PlayerScene.Build assemble an inactive object with the communication,
 * signalling, program and scene components for that role, then activates it and hands control to
 * EngineLoop. A host also gets GamePicture, which draws a fixed test picture into every rendered
 * frame. A user also loads the Web scene on top and gets ScreenReporter, which prints its room and
 * the screen's centre colour so the host's picture can be checked from the user side.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part for one app. dotnet run --project examples/Player -- host|user SERVER_URL
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // Exactly two arguments are accepted, and the first must be literally "host" or "user".
        // Anything else, such as a missing URL or "Host", prints the usage line and exits with
        // code 2 without building a scene.
        if (args.Length != 2 || (args[0] != "host" && args[0] != "user"))
        {
            Console.Error.WriteLine("usage: Player host|user SERVER_URL");
            return 2;
        }

        // Build returns the object inactive, and the next line activates it so its components
        // start with the settings Build already wrote.
        var scene = PlayerScene.Build(args[0] == "host" ? PeerRole.Host : PeerRole.User, args[1]);
        scene.SetActive(true);
        if (args[0] == "user")
        {
            // Only the user side loads the Web scene and adds the reporter, and both happen after
            // the scene object has been activated.
            AdditiveSceneManager.Instance.LoadAdditive(PlayerScene.WebScene);
            scene.AddComponent<ScreenReporter>();
        }
        EngineLoop.RunUntil(null, float.MaxValue);
        return 0;
    }
}

/// <summary>
/// Builds what the game's scene holds for a role, inactive so that the caller can change settings
/// before Awake, as the inspector does.
/// </summary>
public static class PlayerScene
{
    public const string WebScene = "Web";

    public static GameObject Build(PeerRole role, string serverUrl)
    {
        // The name comes from the enum value, so a host object is called "Host scene".
        var go = new GameObject(role + " scene");
        // The object is deactivated before any component is added, so none of them runs Awake
        // until the caller activates it, and every field set below is in place by then.
        go.SetActive(false);

        var coms = go.AddComponent<ComsManager>();
        coms.role = role;
        // Only the user side switches to Cloud compute, and the host keeps ComsManager's default.
        if (role == PeerRole.User) coms.computeMode = ComputeMode.Cloud;
        go.AddComponent<SignalingHelper>().serverUrl = serverUrl;

        var main = go.AddComponent<Main>();
        // The default resolution is read from the engine screen once, at build time.
        main.DefaultResolution = new int2(EngineLoop.Screen.width, EngineLoop.Screen.height);
        var pm = go.AddComponent<ProgramManager>();
        pm.main = main;
        pm.notificationManager = go.AddComponent<NotificationManager>();
        go.AddComponent<RemoteFunctionReceiver>();
        go.AddComponent<AdditiveSceneManager>();

        // The same 160x90 at 10 fps setting goes to whichever peer the role creates.
        var streaming = new StreamingSettings { width = 160, height = 90, fps = 10 };
        if (role == PeerRole.Host)
        {
            go.AddComponent<GamePicture>();
            coms.hostPeer = go.AddComponent<HostPeer>();
            coms.hostPeer.streamingSettings.streaming = streaming;
            // Two fallback steps are listed in this order: 15 fps at 0.75 of the resolution, then
            // 15 fps at 0.5.
            coms.hostPeer.streamingSettings.VideoDowngradeOrder = new[]
            {
                new QualityConfig { streamFps = 15, resolutionScale = 0.75f },
                new QualityConfig { streamFps = 15, resolutionScale = 0.5f },
            };
            go.AddComponent<HostConnectionGuard>();
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                // The handler runs on every scene load. It skips the scene named Core, skips when
                // go has been destroyed (Unity's bool conversion of an Object is false then), and
                // skips when a FullGameViewCapture is already present, so at most one is added.
                if (scene.name != "Core" && go && go.GetComponent<FullGameViewCapture>() == null)
                    go.AddComponent<FullGameViewCapture>();
            };
        }
        else
        {
            coms.userPeer = go.AddComponent<UserPeer>();
            coms.userPeer.streamingSettings.streaming = streaming;
            go.AddComponent<StreamView>();
        }
        return go;
    }
}

/// <summary>
/// The host game's picture, drawn on the screen each frame: red above, blue below, a green square
/// in the middle.
/// </summary>
public class GamePicture : MonoBehaviour
{
    private Texture2D _picture;

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // The texture is rebuilt only when it is missing or the destination size differs, so
        // steady frames reuse it and a resize makes a new one.
        if (_picture == null || _picture.width != dest.width || _picture.height != dest.height)
        {
            int w = dest.width, h = dest.height;
            var rgba = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // For a 160x90 target, integer division gives w/2=80, w/8=20, h/2=45 and
                    // h/8=11. The centre block is therefore x 61..99 and y 35..55.
                    bool centre = Math.Abs(x - w / 2) < w / 8 && Math.Abs(y - h / 2) < h / 8;
                    // Outside the centre, rows with y below h/2 take the first colour and the rest
                    // take the second. Each array holds three colour bytes.
                    var c = centre ? new byte[] { 0, 200, 0 } : y < h / 2 ? new byte[] { 220, 30, 30 } : new byte[] { 30, 30, 220 };
                    // Each pixel takes 4 bytes starting at (y*w+x)*4; for example, x=1, y=0 starts
                    // at byte 4. The three colour bytes are copied there, and the fourth, set
                    // next, is alpha 255.
                    c.CopyTo(rgba, (y * w + x) * 4);
                    rgba[(y * w + x) * 4 + 3] = 255;
                }
            }
            _picture = new Texture2D(w, h);
            _picture.LoadRawTextureData(rgba);
            _picture.Apply();
        }
        Graphics.Blit(_picture, dest);
    }
}

/// <summary>
/// Prints about once a second the room the user claimed and the colour at the centre of its screen.
/// </summary>
public class ScreenReporter : MonoBehaviour
{
    private float _next;

    void Update()
    {
        // _next starts at 0, so the first Update reports at once, and later reports are at least
        // one second of game time apart.
        if (Time.time < _next) return;
        _next = Time.time + 1f;
        // Reads UserPeer's private instance field named room by reflection, so this depends on
        // that field keeping its name. The value is taken now and printed later alongside pixels
        // that arrive in the readback callback.
        var room = typeof(UserPeer).GetField("room", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(ComsManager.Instance.userPeer);
        var screen = EngineLoop.Screen;
        AsyncGPUReadback.Request(screen, 0, TextureFormat.RGBA32, r =>
        {
            var px = r.GetData<byte>();
            // This is the byte offset of the centre pixel at 4 bytes per pixel, with R, G and B at
            // that offset and the next two. For 160x90 it is (45*160+80)*4 = 29120.
            int i = (screen.height / 2 * screen.width + screen.width / 2) * 4;
            Console.WriteLine($"room: {room}  centre: rgb({px[i]}, {px[i + 1]}, {px[i + 2]})");
        });
    }
}
