using Byn.Awrtc;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Events;

public class UserPeer : AutoPeerBase
{
    [Header("Match (filled by server)")]
    [SerializeField] private string room = "";

    [Header("Retry")]
    [SerializeField] private bool autoRetry = true;
    [SerializeField] private float retryDelayMin = 1f;
    [SerializeField] private float retryDelayMax = 4f;

    [SerializeField] private UnityEvent OnFailedToConnect;

    /// <summary>
    /// Drives the backoff exponent; a successful claim or a manual connect resets it to 0.
    /// </summary>
    private int _retries = 0;
    private bool _claiming = false;
    private Coroutine _retryCo;
    private string _hostId;
    /// <summary>
    /// Static so that OnDisable during quit does not send a second leave request after
    /// OnApplicationQuit.
    /// </summary>
    static bool s_AppIsQuitting;

    protected override System.Collections.IEnumerator StartSignalingAsync()
    {
        // If inspector didn't supply a room, try to claim one.
        // Otherwise, assume hard-coded room is intentional and just call.
        if (string.IsNullOrEmpty(room))
        {
            yield return ClaimAndCall();
        }
        else
        {
            _call.Call(room);
        }
    }

    protected override void ContinueAfterRecreateDataOnly()
    {
        // Just reuse the stored room
        if (!string.IsNullOrEmpty(room))
        {
            _call.Call(room);
        }
    }


    /// <summary>
    /// The user never quits on hangup; with autoRetry on it claims a new host instead.
    /// </summary>
    protected override void OnRemoteHangup()
    {
        if (!autoRetry) return;
        if (_retryCo == null)
            _retryCo = StartCoroutine(RetryClaimLoop("remote hangup"));
    }

    protected override void OnTransientFailure(string reason)
    {
        // With autoRetry off, a failure goes straight to OnFailedToConnect.
        if (!autoRetry) { NotifyConnectionFailed(reason); return; }
        if (_retryCo == null && gameObject.activeInHierarchy)
            _retryCo = StartCoroutine(RetryClaimLoop(reason));
    }

    protected override void OnConnected()
    {
        // Send the current compute mode so the host adapts its rendering pipeline.
        var coms = ComsManager.Instance;
        if (coms != null)
        {
            // Sent on connect because the host relies on the user's compute mode to choose its
            // pipeline.
            SendData(PeerProtocol.BuildComputeMode(coms.GetComputeMode()), true);
        }

        // Sync current scene name
        var mgr = AdditiveSceneManager.Instance;
        if (mgr != null)
        {
            string sceneName = mgr.GetCurrentUserSceneName();
            if (!string.IsNullOrEmpty(sceneName))
            {
                SendData(PeerProtocol.BuildScene(sceneName), true);
            }
        }

    }
    protected override void OnCustomControlMessage(string s)
    {
        if (string.IsNullOrEmpty(s)) return;
        // Echo ping logic

        if (PeerProtocol.TryParsePing(s, out int id))
        {
            // The ping is returned unchanged so the host can match its id and time the round trip.
            SendData(s, true);
            return;
        }

        if (PeerProtocol.TryStripRpcPrefix(s, out string rpcJson))
        {
            var cmd = RemoteFunctionReceiver.Instance;
            if (cmd != null) cmd.ProcessMessage(rpcJson);
            return;
        }
    }
    protected override bool OnCustomDataMessage(byte[] data)
    {
        return RemoteFunctionReceiver.TryProcessBinaryPayload(data);
    }


    public void AttemptToConnect()
    {
        // Manual “connect now” button — reset retries
        _retries = 0;
        // Stops any running backoff so a manual attempt is not followed by a delayed duplicate
        // claim.
        if (_retryCo != null) { StopCoroutine(_retryCo); _retryCo = null; }
        StartCoroutine(StartSignalingAsync()); // headless requests room from signaling server
    }
    // ---------- signaling helpers ----------
    public bool TryRequestResolutionScaleDecrease(string reason)
    {

        if (!_connected)
        {
            return false;
        }

        // The host answers each RES_DOWN with at most one downgrade step.
        SendData(PeerProtocol.CmdResolutionDown, true); // here we request step-down
        Debug.Log("Resolution scale downgrade requested. Reason: " + reason);
        return true;
    }

    protected override void OnDisable()
    {
        if (!s_AppIsQuitting && gameObject.activeInHierarchy)
            StartCoroutine(SendUserLeave());
        base.OnDisable();
    }

    void OnApplicationQuit()
    {
        s_AppIsQuitting = true;
        StartCoroutine(SendUserLeave());
    }

    private System.Collections.IEnumerator SendUserLeave()
    {
        if (_connected)
        {
            SendData(PeerProtocol.BuildLeave(), true);
        }

        if (!string.IsNullOrEmpty(room) || !string.IsNullOrEmpty(_hostId))
        {
            if (SignalingHelper.Instance != null)
                yield return SignalingHelper.Instance.UserLeave(room, _hostId);
        }

        room = "";
        _hostId = null;
    }

    // Attempts to claim a host from the server.
    private System.Collections.IEnumerator ClaimAndCall()
    {
        // Claims cannot overlap, so a second claim cannot release the host the first one just got.
        if (_claiming) yield break;
        _claiming = true;

        string oldRoom = room;
        // The previous room or host is released before claiming again, so the server does not keep
        // the old host assigned.
        if (!string.IsNullOrEmpty(oldRoom) || !string.IsNullOrEmpty(_hostId))
        {
            if (SignalingHelper.Instance != null)
            {
                yield return SignalingHelper.Instance.UserLeave(oldRoom, _hostId);
                room = "";
            }
        }

        ClaimResp claim = null;
        string claimErr = null;
        if (SignalingHelper.Instance != null)
            yield return SignalingHelper.Instance.ClaimHost((r) => claim = r, (e) => claimErr = e);
        // Cleared before the outcome is checked, so the retry loop can claim again.
        _claiming = false;

        if (claimErr != null || claim == null || string.IsNullOrEmpty(claim.room))
        {
            // no host free – retry the claim flow later
            if (autoRetry && _retryCo == null)
                _retryCo = StartCoroutine(RetryClaimLoop("no host available"));
            yield break;
        }

        room = claim.room;
        _hostId = claim.hostId;

        _call.Call(room);

        _retries = 0;
    }

    private System.Collections.IEnumerator RetryClaimLoop(string reason)
    {
        int lastRetries = 0;

        while (!_connected)
        {
            // Guard against overlapping loops:
            // if another loop that was started (with leftover _retries counter)
            // is still alive it should exit itself.
            // If another loop is ahead of us, stop this one
            if (_retries < lastRetries) yield break;

            // Backoff grows as retryDelayMin times 2 to the power _retries, capped at
            // retryDelayMax; with 1 and 4 that gives 1, 2, 4, 4 s.
            float wait = Mathf.Min(retryDelayMax, retryDelayMin * Mathf.Pow(2f, _retries));
            Debug.LogWarning($"[UserPeer] Attempt {_retries+1} failed: {reason}. Retrying in {wait:0.##}s");
            _retries++;
            lastRetries = _retries;

            yield return new WaitForSeconds(wait); // honors Unity time (incl. editor pause)
            yield return ClaimAndCall();
            // A successful claim resets _retries and ends the retrying; a failure of the call it
            // placed starts a new loop.
            if (_retries == 0) break;
        }
        // Cleared when connected or after a successful claim; a loop that exits early leaves the
        // field to whichever loop is still running.
        _retryCo = null;
    }

    private void NotifyConnectionFailed(string reason)
    {
        Debug.LogError("[UserPeer] Connection failed: " + reason);
       
        OnFailedToConnect?.Invoke();
    }

}
