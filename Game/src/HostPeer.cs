/*
 * Runs the host side of a peer call: it registers with signaling to get a room, listens on it,
 * keeps the registration alive with heartbeats, and pings the connected user to log round-trip
 * time. Streaming settings are kept in step with ProgramManager's resolution and Main's frame
 * rate. Each time OnResolutionDownRequest runs, the next VideoDowngradeOrder step is applied.
 * Control messages from the user go to leave handling, ping matching, RPC, additive scene loading
 * or compute mode. A user hangup quits the app, transient failures retry listening with backoff,
 * and disabling or quitting unregisters the host.
 */
using Byn.Awrtc;
using Unity.Mathematics;
using Unity.Profiling;
using UnityEngine;

public class HostPeer : AutoPeerBase
{
    [Header("Match (filled by server)")]
    [SerializeField] private string room = "";

    [Header("Diagnostics")]
    [SerializeField] private float pingIntervalSeconds = 5f;

    private Main _main;
    private string _hostId;
    private Coroutine _heartbeatCo;
    private Coroutine _reconnectCo;
    private float _nextPingTime;
    /// <summary>
    /// Only one ping is tracked; sending a new one overwrites the id, so a late echo of an older
    /// ping is logged as unmatched.
    /// </summary>
    private int _pendingPingId;
    private float _pendingPingSentAt;
    /// <summary>
    /// Makes the first hangup or leave message the only one that calls Application.Quit;
    /// OnConnected clears it for the next connection.
    /// </summary>
    private bool _hasHandledDisconnect = false;
    private const float heartbeatIntervalSeconds = 2f;
    /// <summary>
    /// Static so OnDisable can tell that OnApplicationQuit has already started the unregister
    /// request.
    /// </summary>
    static bool s_AppIsQuitting;

    /// <summary>
    /// Last resolution written into the streaming settings; SyncStreamingSettingsResolution
    /// compares against it so an unchanged resolution costs nothing per frame.
    /// </summary>
    private int2 _lastStreamingResolution;
    /// <summary>
    /// Index of the next VideoDowngradeOrder step to apply; a new registration sets it back to 0.
    /// </summary>
    private int _videoDowngradeStepIndex;
    /// <summary>
    /// Last applied quality step, whose applicationFps GetApplicationFpsForRemote prefers.
    /// </summary>
    private QualityConfig _currentQualityConfig;
    /// <summary>
    /// Persist HostId
    /// </summary>
    private static string s_HostKey = null;

    /// <summary>
    /// Runs before the base Start, so the frame rate and Main's default resolution are set before
    /// anything else here uses them.
    /// </summary>
    protected void Awake()
    {
        CopySettingsToMain();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
        // Runs every frame, even while disconnected, so the streaming settings follow resolution
        // changes.
        SyncStreamingSettingsResolution();
 

        if (!_connected) return;


        if (pingIntervalSeconds <= 0f) return;
        // Scheduling uses scaled Time.time, while the round-trip time uses realtimeSinceStartup so
        // time scale does not skew the measurement.
        if (Time.time < _nextPingTime) return;

        _pendingPingId = UnityEngine.Random.Range(0, 1000000);
        _pendingPingSentAt = Time.realtimeSinceStartup;
        _nextPingTime = Time.time + pingIntervalSeconds;

        string payload = PeerProtocol.BuildPing(_pendingPingId);
        SendData(payload, true);
    }
    /// <summary>
    /// Syncs StreamingSettings with program settings
    /// </summary>
    public void CopySettingsToMain()
    {
        // The fps falls back in order: streaming fps, then the default quality config's streamFps,
        // then Application.targetFrameRate, then defaultFPS. For example 0, 30 gives 30; 0, 0 with
        // a target of -1 gives defaultFPS. The frame rate is applied even when Main is absent, but
        // the resolution is only copied when both sides are positive.
        if (streamingSettings == null) return;

        int width = streamingSettings.streaming.width;
        int height = streamingSettings.streaming.height;
        int fps = streamingSettings.streaming.fps;

        // FPS fallback when streamingSettings.fps is not set (0)
        if (fps <= 0)
        {
            int qualityFps = streamingSettings.defaultQualityConfig.streamFps;
            if (qualityFps > 0)
            {
                fps = qualityFps;
            }
            else
            {
                fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : defaultFPS;
            }
        }
        ApplicationHelper.SetTargetFrameRate(fps);

        CheckMain();
        if (_main == null)
        {
            return;
        }

        if (fps > 0)
        {
            _main.TargetFrameRate = fps;
        }
        if (width > 0 && height > 0)
        {
            _main.DefaultResolution = new int2(width, height);
        }
    }
    /// <summary>
    /// Takes the resolution from ProgramManager, or Main.DefaultResolution when that is not
    /// positive, and the fps from the streaming settings, or defaultFPS. It writes both back and
    /// applies them without the flag that UpdateStreamingResolution passes as true.
    /// </summary>
    private void ResetStreamingFromMain()
    {
        if (streamingSettings == null)
        {
            return;
        }
        CheckMain();

        var pm = ProgramManager.Instance;
        if (_main == null || pm == null) return;

        int2 res = pm.ResolutionInt2;
        if (res.x <= 0 || res.y <= 0)
        {
            res = _main.DefaultResolution;
        }

        var streaming = streamingSettings.streaming;
        // FPS fallback when streamingSettings.fps is not set (0)
        int fps = streaming.fps > 0 ? streaming.fps : defaultFPS;

        streaming.width = res.x;
        streaming.height = res.y;
        streaming.fps = fps;
        streamingSettings.streaming = streaming;

        ApplyStreamingSettings(streaming, false);
        // Caching the applied resolution keeps SyncStreamingSettingsResolution from treating it as
        // a change on the next frame.
        _lastStreamingResolution = res;
    }

    /// <summary>
    /// Looks Main up lazily; while none exists the search repeats on every call.
    /// </summary>
    private void CheckMain()
    {
        if (_main == null)
            _main = FindFirstObjectByType<Main>();
    }

    protected override System.Collections.IEnumerator StartSignalingAsync()
    {
        HostRegisterResp reg = null;
        string regErr = null;
        if (SignalingHelper.Instance != null)
        {
             yield return SignalingHelper.Instance.RegisterHost( s_HostKey, (r) => reg = r, (e) => regErr = e);
        }
        // A missing SignalingHelper, an error or an empty room ends the coroutine without
        // listening; nothing here schedules a retry.
        if (regErr != null || reg == null || string.IsNullOrEmpty(reg.room)) yield break;

        _hostId = reg.hostId;
        s_HostKey = reg.hostId;
        room = reg.room;
        // A fresh registration restarts the downgrade path from its first step and the default
        // quality config.
        _videoDowngradeStepIndex = 0;
        _currentQualityConfig = streamingSettings != null ? streamingSettings.defaultQualityConfig : default;
 
        // Listening starts before the heartbeat. The heartbeat coroutine only starts when none is
        // running, so re-registration from RetryListenLoop does not stack loops.
        _call.Listen(room);

        // Start heartbeat if not already running
        if (_heartbeatCo == null && SignalingHelper.Instance != null)
            _heartbeatCo = StartCoroutine(HeartbeatLoop());


        Debug.Log("[HostPeer] Waiting in room");
    }

    /// <summary>
    /// Picks the post-processed texture when anti-aliasing is on, but only fills inputTexture when
    /// it is empty. It then rebuilds the streaming settings from the current resolution before
    /// listening again on the stored room.
    /// </summary>
    protected override void ContinueAfterRecreateDataOnly()
    {
        CheckMain();
        if (_main != null)
        {
            // If inputTexture is not set, set it to the renderTexture
            RenderTexture rt = _main.DoUseAntiAliasing ? _main.ppRenderTexture : _main.renderTexture;
            if (rt != null && inputTexture == null)
                inputTexture = rt;
        }

        ResetStreamingFromMain();

        // Reuse the stored room so the peer can rejoin without re-claiming
        if (!string.IsNullOrEmpty(room))
            _call.Listen(room);
    }

    /// <summary>
    /// Makes the first stream settings use the program's current resolution rather than the
    /// inspector values.
    /// </summary>
    protected override void OnBeforeInitialStreamSettings()
    {
        ResetStreamingFromMain();
    }

    protected override void OnConnected()
    {
        base.OnConnected();
        _hasHandledDisconnect = false;
    }

    /// <summary>
    /// Reached both from the base class and from a leave message; the flag keeps Application.Quit
    /// to one call per connection.
    /// </summary>
    protected override void OnRemoteHangup()
    {
        if (_hasHandledDisconnect) return;
        _hasHandledDisconnect = true;

        Debug.Log("[HostPeer] User disconnected. Quitting app.");
        Application.Quit();
    }

    /// <summary>
    /// The reason is not used. At most one RetryListenLoop runs at a time, because the field is
    /// only set while null and the loop clears it when it ends.
    /// </summary>
    protected override void OnTransientFailure(string reason)
    {
     
            // If we're mid-negotiation and peer stalled/network error, try to rejoin listen rather than hard quit.
            if (_reconnectCo == null)
                _reconnectCo = StartCoroutine(RetryListenLoop());
        
    }

    protected override void OnDisable()
    {
        // Skipped during quit because OnApplicationQuit already starts the request, and skipped on
        // an inactive object because Unity cannot start a coroutine there.
        if (!s_AppIsQuitting && gameObject.activeInHierarchy)
            StartCoroutine(SendHostUnregister());
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    void OnApplicationQuit()
    {
        s_AppIsQuitting = true;
        StartCoroutine(SendHostUnregister());
    }

    private System.Collections.IEnumerator SendHostUnregister()
    {
        if (!string.IsNullOrEmpty(_hostId) && SignalingHelper.Instance != null)
            yield return SignalingHelper.Instance.UnregisterHost(_hostId);
        // Cleared even when SignalingHelper is missing; an empty hostId also ends HeartbeatLoop.
        _hostId = null;
    }
    /// <summary>
    /// Checks run in a fixed order and the first match wins: leave, ping echo, RPC, scene, compute
    /// mode. Unrecognised text is ignored.
    /// </summary>
    protected override void OnCustomControlMessage(string s)
    {
        if (string.IsNullOrEmpty(s)) return;
        if (PeerProtocol.IsLeave(s))
        {

            Debug.Log("User disconnected");
            OnRemoteHangup();
            return;
        }
        if (PeerProtocol.TryParsePing(s, out int id))
        {
            if (id == _pendingPingId)
            {
                // For example, sent at 10.000 s real time and echoed at 10.045 s gives 45 ms.
                float rtt = (Time.realtimeSinceStartup - _pendingPingSentAt) * 1000f; // ms
                Debug.Log($"Ping: {rtt:0.##} ms");
            }
            else
            {
                Debug.Log($"[HostPeer] Received ping echo for id {id} but no matching pending ping.");
            }
            return;
        }

        if (PeerProtocol.TryStripRpcPrefix(s, out string rpcJson))
        {
            var cmd = RemoteFunctionReceiver.Instance;
            if (cmd != null) cmd.ProcessMessage(rpcJson);
            return;
        }

        if (PeerProtocol.TryParseScene(s, out string sceneName))
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                var mgr = AdditiveSceneManager.Instance;
                // An empty scene name is dropped, and nothing loads if there is no
                // AdditiveSceneManager.
                if (mgr != null) mgr.LoadAdditive(sceneName);
            }
            return;
        }

        if (PeerProtocol.TryParseComputeMode(s, out ComputeMode mode))
        {
            ComsManager.Instance.SetUserComputeModeFromPeer(mode);
            return;
        }
    }
    protected override bool OnCustomDataMessage(byte[] data)
    {
        // Binary payloads all go to RemoteFunctionReceiver, and its result is returned to the base
        // class.
        return RemoteFunctionReceiver.TryProcessBinaryPayload(data);
    }

    protected override void OnResolutionDownRequest()
    {
        // The base handler runs first, then one downgrade step; a false result (steps used up or
        // invalid) is ignored.
        base.OnResolutionDownRequest();
        // Fallback: apply the next step in the shared downgrade path.
        TryApplyVideoDowngradeStep();
    }

    /// <summary>
    /// Fallback order: current step applicationFps, default config applicationFps, default config
    /// streamFps, Main.TargetFrameRate, Application.targetFrameRate, then defaultFPS. For example,
    /// a current step with applicationFps 0 and a default config with 0 and 30 returns 30.
    /// </summary>
    protected override int GetApplicationFpsForRemote()
    {
        // Prefer remote-specific FPS from QualityConfig
        if (_currentQualityConfig.applicationFps > 0)
        {
            return _currentQualityConfig.applicationFps;
        }

        if (streamingSettings != null)
        {
            var cfg = streamingSettings.defaultQualityConfig;
            if (cfg.applicationFps > 0)
            {
                return cfg.applicationFps;
            }
            if (cfg.streamFps > 0)
            {
                return cfg.streamFps;
            }
        }

        CheckMain();
        if (_main != null && _main.TargetFrameRate > 0)
            return _main.TargetFrameRate;


        if (Application.targetFrameRate > 0)
            return Application.targetFrameRate;

        return defaultFPS;
    }

    /// <summary>
    /// A streamFps of 0 or less passes because it means leave the stream fps alone. Otherwise it
    /// must equal an entry of Main.FpsSteps exactly; for example 45 fails if the steps hold only 30
    /// and 60.
    /// </summary>
    private bool ValidateQualityConfig(QualityConfig qc)
    {
        if (qc.streamFps <= 0)
        {
            return true;
        }

        foreach (var step in Main.FpsSteps)
        {
            if (step == qc.streamFps)
            {
                return true;
            }
        }

        Debug.LogError("QualityConfig streamFps " + qc.streamFps +
                       " is not in Main.FpsSteps.");
        return false;
    }

    /// <summary>
    /// Main video downgrade entry point (host-only).
    /// </summary>
    private bool TryApplyVideoDowngradeStep()
    {
        // Applies the step at the current index in three parts: resolution scale, local frame
        // rate, then stream size and fps. An invalid step returns false without moving the index,
        // so later requests try the same step again.
        if (streamingSettings == null)
        {
            return false;
        }

        var steps = streamingSettings.VideoDowngradeOrder;
        var pm = ProgramManager.Instance;

        if (steps == null || steps.Length == 0)
        {
            return false;
        }

        // Once every step has been applied, further requests return false.
        if (_videoDowngradeStepIndex >= steps.Length)
        {
            return false;
        }
        var step = steps[_videoDowngradeStepIndex];

        if (!ValidateQualityConfig(step))
        {
            return false;
        }

        // Recorded before applying, so GetApplicationFpsForRemote reports the new step.
        _currentQualityConfig = step;

        // 1) Resolution: apply via ProgramManager (which asks Main to re-render)
        if (pm != null)
        {
            pm.ApplyQualityScale(step.resolutionScale, true);
        }

        // 2) Application FPS: apply locally on host for now
        CheckMain();
        // streamFps wins over applicationFps. For example 30 and 60 gives 30, while 0 and 60 gives
        // 60; with both 0 the local rate is left unchanged.
        int fps = step.streamFps > 0 ? step.streamFps : step.applicationFps;
        if (_main != null && fps > 0)
        {
            _main.TargetFrameRate = fps;
            ApplicationHelper.SetTargetFrameRate(fps);
        }

        // 3) Stream FPS: only touch MediaSender encode size / fps via Streaming
        if (pm != null)
        {
            // Reads the resolution after ApplyQualityScale has run; a step fps of 0 leaves the
            // stream fps as it was.
            UpdateStreamingResolution(pm, step.streamFps);
            if (pm.notificationManager != null)
            {
                pm.notificationManager.OpenNotification("ResolutionTip");
            }
        }
        else if(step.streamFps > 0)
        {
            // resolutionSettings was empty then we still 
            //need to apply frame rate to the streaming settings
            var streaming = streamingSettings.streaming;
            streaming.fps = step.streamFps;
            streamingSettings.streaming = streaming;
            ApplyStreamingSettings(streaming, true);
        }

        // Advanced only after the step has been applied.
        _videoDowngradeStepIndex++;
        return true;
    }

    /// <summary>
    /// If the program resolution is not positive, the whole update is skipped, including the fps.
    /// Otherwise the new size, and a positive fps, are written, cached and applied to the active
    /// sender.
    /// </summary>
    private void UpdateStreamingResolution(ProgramManager pm, int newFps)
    {

        if (pm == null)
        {
            return;
        }

        if (streamingSettings == null)
        {
            return;
        }

        int2 res = pm.ResolutionInt2;
        if (res.x <= 0 || res.y <= 0)
        {
            return;
        }

        var streaming = streamingSettings.streaming;
   
        streaming.width = res.x;
        streaming.height = res.y;
        // Only override stream FPS when the downgrade step explicitly requests it.
        if (newFps > 0)
        {
            streaming.fps = newFps;
        }

        streamingSettings.streaming = streaming;

        // Apply new streaming resolution on the active video sender.
        _lastStreamingResolution = res;
        ApplyStreamingSettings(streaming, true);
    }

    /// <summary>
    /// Only rewrites the stored width and height and caches them; it does not call
    /// ApplyStreamingSettings, so the running sender is not reconfigured here.
    /// </summary>
    private void SyncStreamingSettingsResolution()
    {
        var pm = ProgramManager.Instance;
        if (pm == null)
        {
            return;
        }

        if (streamingSettings == null)
        {
            return;
        }

        int2 res = pm.ResolutionInt2;
        if (res.x <= 0 || res.y <= 0)
        {
            return;
        }

        // Fast-path: nothing changed and already cached.
        if (_lastStreamingResolution.x == res.x && _lastStreamingResolution.y == res.y)
        {
            return;
        }

        var streaming = streamingSettings.streaming;

        // If streamingSettings already matches the resolution, just cache it.
        if (streaming.width == res.x && streaming.height == res.y)
        {
            // Settings that already match just refresh the cache, so the comparison does not
            // repeat on every frame.
            _lastStreamingResolution = res;
            return;
        }

        streaming.width = res.x;
        streaming.height = res.y;
        streamingSettings.streaming = streaming;
        _lastStreamingResolution = res;
    }

    /// <summary>
    /// Each heartbeat request runs to completion before the 2-second wait, so the period is the
    /// request time plus 2 s. The loop ends when hostId is cleared, the object is inactive or
    /// SignalingHelper is gone.
    /// </summary>
    private System.Collections.IEnumerator HeartbeatLoop()
    {
        var wait = new WaitForSeconds(heartbeatIntervalSeconds);
        while (!string.IsNullOrEmpty(_hostId) && gameObject.activeInHierarchy && SignalingHelper.Instance != null)
        {
            yield return SignalingHelper.Instance.HeartbeatHost(_hostId);
            yield return wait;
        }
    }

    /// <summary>
    /// The wait doubles after each attempt and is capped at 8 s: 1, 2, 4, 8, 8 and so on. With no
    /// stored room it registers again instead of listening.
    /// </summary>
    private System.Collections.IEnumerator RetryListenLoop()
    {
        float delay = 1f;
        while (!_connected && gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(delay);
            // A user that connected during the wait keeps its call.
            if (_connected) break;
            if (!string.IsNullOrEmpty(room))
                _call.Listen(room);
            else
                yield return StartSignalingAsync();
            delay = Mathf.Min(8f, delay * 2f);
        }
        // Cleared on exit so a later transient failure can start a new loop.
        _reconnectCo = null;
    }

}
