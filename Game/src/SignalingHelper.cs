using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Talks to the control-plane server: hosts register, heartbeat and unregister, users claim a host
/// and leave it. serverUrl, the server's base address, also gives the signaling and ICE addresses.
/// </summary>
public class SignalingHelper : MonoBehaviour
{
    public static SignalingHelper Instance { get; private set; }

    [Tooltip("Base address of the control-plane server, e.g. http://127.0.0.1:8080")]
    public string serverUrl = "";

    [SerializeField] private int requestTimeoutSeconds = 10;

    /// <summary>
    /// The signaling relay: the server's address over WebSocket, at /ws.
    /// </summary>
    public static string SignalingUrl => Instance == null ? null : "ws" + Instance.serverUrl.TrimEnd('/').Substring(4) + "/ws";

    public static string IceBase => Instance == null ? null : Instance.serverUrl;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public IEnumerator RegisterHost(string hostKey, Action<HostRegisterResp> onOk, Action<string> onErr)
    {
        return Post("/host/register", new HostIdBody { hostKey = hostKey }, onOk, onErr);
    }

    public IEnumerator HeartbeatHost(string hostId)
    {
        return Post<OkResp>("/host/heartbeat", new HostIdBody { hostKey = hostId }, null, null);
    }

    public IEnumerator UnregisterHost(string hostId)
    {
        return Post<OkResp>("/host/unregister", new HostIdBody { hostKey = hostId }, null, null);
    }

    public IEnumerator ClaimHost(Action<ClaimResp> onOk, Action<string> onErr)
    {
        return Post("/user/claim", new HostIdBody(), onOk, onErr);
    }

    public IEnumerator UserLeave(string room, string hostId)
    {
        return Post<OkResp>("/user/leave", new LeaveBody { room = room, hostId = hostId }, null, null);
    }

    /// <summary>
    /// Sends body as JSON and hands the parsed response to onOk, or the error to onErr.
    /// </summary>
    private IEnumerator Post<T>(string path, object body, Action<T> onOk, Action<string> onErr)
    {
        using (var req = UnityWebRequest.Post(serverUrl.TrimEnd('/') + path, JsonUtility.ToJson(body), "application/json"))
        {
            req.timeout = requestTimeoutSeconds;
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("[SignalingHelper] " + path + " failed: " + req.error);
                onErr?.Invoke(req.error ?? "Network error");
                yield break;
            }

            T resp;
            try
            {
                resp = JsonUtility.FromJson<T>(req.downloadHandler.text);
            }
            catch (Exception ex)
            {
                onErr?.Invoke("JSON parse error: " + ex.Message);
                yield break;
            }
            onOk?.Invoke(resp);
        }
    }
}
