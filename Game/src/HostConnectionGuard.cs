/*
 * On the host only, this checks every frame whether the host peer is connected and loads the core
 * scene when a timeout passes without one. Timer state lives in fields that reset whenever the
 * core scene is active. A session starts on the first frame spent outside it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Host-only: if no user is connected, returns to Core after a timeout.
/// Drops session state when Core is loaded so the next web scene load gets a fresh wait.
/// </summary>
public class HostConnectionGuard : MonoBehaviour
{
    /// <summary>
    /// Seconds of unscaled time, counted from the first frame outside the core scene.
    /// </summary>
    [SerializeField] float noUserAfterSceneOpenTimeout = 60f;
    [SerializeField] float disconnectedWhileActiveTimeout = 20f;
    [SerializeField] string coreSceneName = "Core";

    bool sessionActive;
    float sessionStartedAt;
    bool hadConnection;
    float lastConnectedAt;
    bool isReturning;

    void Update()
    {
        var coms = ComsManager.Instance;
        if (coms == null) return;
        if (!coms.IsHost()) return;

        var host = coms.hostPeer;
        if (host == null) return;

        var scene = SceneManager.GetActiveScene();
        // Clearing isReturning here lets a later session trigger another return.
        if (scene.name == coreSceneName)
        {
            sessionActive = false;
            hadConnection = false;
            isReturning = false;
            return;
        }

        float now = Time.unscaledTime;
        // Example: if the session starts at 100s and no user connects, the return fires at 160s
        // with the default timeout.
        if (!sessionActive)
        {
            sessionActive = true;
            sessionStartedAt = now;
            hadConnection = false;
            lastConnectedAt = 0f;
        }

        // While connected, lastConnectedAt follows the clock, so after a drop at 200s the return
        // fires at 220s.
        if (host.IsConnected)
        {
            hadConnection = true;
            lastConnectedAt = now;
            return;
        }

        if (!hadConnection)
        {
            if (now - sessionStartedAt >= noUserAfterSceneOpenTimeout)
                TryReturnToCore();
        }
        else
        {
            if (now - lastConnectedAt >= disconnectedWhileActiveTimeout)
                TryReturnToCore();
        }
    }

    void TryReturnToCore()
    {
        // This stops LoadScene from being requested again on each frame before the scene switch
        // takes effect.
        if (isReturning) return;
        isReturning = true;
        StartCoroutine(ReturnToCoreCoroutine());
    }

    IEnumerator ReturnToCoreCoroutine()
    {
        SceneManager.LoadScene(coreSceneName);
        yield break;
    }
}
