/*
 * Each frame, this pulls the current remote video frame from ComsManager's remote buffer. When the
 * component's camera renders, OnRenderImage replaces the camera image with that frame if there is
 * one, or else passes the camera image through unchanged.
 */
using UnityEngine;

/// <summary>
/// Represents the UI widget for displaying streamed video content.
/// </summary>
public class StreamView : MonoBehaviour
{
    public RenderTexture streamTexture;

    void Start()
    {
        SetApplicationFramerate();
    }

    /// <summary>
    /// Shows the latest remote frame from the shared buffer, paced at the remote stream's fps.
    /// </summary>
    void Update()
    {
        var coms = ComsManager.Instance;
        if (coms == null) return;

        // The playback rate comes from GetRemoteStreamFps and is 0 when neither peer reports a
        // positive fps.
        coms.remoteBufferManager.ConfigureVideoPlayback(GetRemoteStreamFps());
        streamTexture = coms.remoteBufferManager.GetVideoFrame();
    }

    private void SetApplicationFramerate()
    {
        var coms = ComsManager.Instance;
        if (coms == null || coms.hostPeer == null) return;

        // This runs once, from Start; if hostPeer is still null at that point, the frame rate is
        // never set here.
        ApplicationHelper.SetTargetFrameRate(coms.hostPeer.streamingSettings.streaming.fps);
    }

    private float GetRemoteStreamFps()
    {
        var coms = ComsManager.Instance;
        if (coms == null) return 0f;

        // The host peer's settings take precedence, and the user peer is checked only when the
        // host has no positive fps.
        if (coms.hostPeer != null && coms.hostPeer.streamingSettings.streaming.fps > 0)
            return coms.hostPeer.streamingSettings.streaming.fps;

        if (coms.userPeer != null && coms.userPeer.streamingSettings.streaming.fps > 0)
            return coms.userPeer.streamingSettings.streaming.fps;

        return 0f;
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (streamTexture != null)
        {
            Graphics.Blit(streamTexture, dest);
        }
        else
        {
            Graphics.Blit(src, dest);
        }
    }
}
