using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Captures the entire Game View including UI into a RenderTexture.
/// </summary>
public class FullGameViewCapture : MonoBehaviour
{
    public int width;
    public int height;

    public bool useScreenSize = true;

    public RenderTexture output;
    /// <summary>
    /// Only textures this component created are released; an output assigned from outside is never
    /// destroyed here.
    /// </summary>
    bool ownsRT;

    /// <summary>Intermediate buffer for ScreenCapture → output (ARGBHalf + sRGB often errors in Unity 6).</summary>
    RenderTexture captureScratch;
    bool ownsScratch;

    public event Action<RenderTexture> OnCaptured;
    Coroutine loop;

    void Start()
    {
        EnsureRT();

        // The host streams what this captures.
        OnCaptured += rt => { if (ComsManager.Instance.hostPeer != null) ComsManager.Instance.hostPeer.inputTexture = rt; };

        // The loop starts only when the peer asked for Cloud mode and this side is host; otherwise
        // nothing is captured automatically.
        if (ComsManager.Instance.userComputeModeFromPeer == ComputeMode.Cloud)
        {
            if (ComsManager.Instance.IsHost())
            {
                loop = StartCoroutine(CaptureLoop());
            }
        }
    }

    void OnEnable()
    {
        // A loop that OnDisable stopped starts again when the component is enabled again.
        if (loop != null) loop = StartCoroutine(CaptureLoop());
    }

    void OnDisable()
    {
        // Stopping the loop before releasing the textures keeps Capture from running on destroyed
        // targets.
        if (loop != null) StopCoroutine(loop);

        if (ownsRT && output != null)
        {
            output.Release();
            Destroy(output);
            output = null;
            ownsRT = false;
        }

        if (ownsScratch && captureScratch != null)
        {
            captureScratch.Release();
            Destroy(captureScratch);
            captureScratch = null;
            ownsScratch = false;
        }
    }

    void OnValidate()
    {
        // Keep RT in sync if size changes in inspector
        if (!Application.isPlaying) return;
        EnsureRT();
    }

    IEnumerator CaptureLoop()
    {
        while (true)
        {
            // capture at end of frame so UI is built
            yield return new WaitForEndOfFrame();
            // The mode and role are checked again every frame, so a change after Start pauses
            // capture without ending the loop.
            if (ComsManager.Instance.userComputeModeFromPeer == ComputeMode.Cloud)
            {
                if (ComsManager.Instance.IsHost())
                {
                    Capture();
                }
                    
            }
                
        }
    }

    public void Capture()
    {
        EnsureRT();
        // EnsureRT returns early when no size is known yet, so Capture silently skips until a
        // resolution is available.
        if (output == null || captureScratch == null) return;

        // This captures the entire contents of the Game View (camera + Canvas overlays)
        ScreenCapture.CaptureScreenshotIntoRenderTexture(captureScratch);

        // Unity's Game View readback is top-row = world bottom; flip Y into `output` (ARGB32).
        Graphics.Blit(
            captureScratch,
            output,
            new Vector2(1f, -1f),
            new Vector2(0f, 1f));

        // Subscribers receive the same output texture every frame and must not release it.
        OnCaptured?.Invoke(output);
    }

    void EnsureRT()
    {
        int reqW, reqH;

        var programManager = ProgramManager.Instance;

        // A zero or negative inspector size falls back to the program resolution just as
        // useScreenSize does.
        if (useScreenSize || width <= 0 || height <= 0)
        {
            // With no valid resolution any existing textures are left untouched, even at a stale
            // size.
            if (programManager == null || programManager.ResolutionInt2.x <= 0 || programManager.ResolutionInt2.y <= 0)
                return;

            reqW = programManager.ResolutionInt2.x;
            reqH = programManager.ResolutionInt2.y;
        }
        else
        {
            reqW = width;
            reqH = height;
        }

        // An output of the wrong size that this component does not own is kept as it is, and no
        // new one is made.
        if (output != null)
        {
            if (output.width != reqW || output.height != reqH)
            {
                // size changed -> recreate (only if we own it)
                if (ownsRT)
                {
                    output.Release();
                    Destroy(output);
                    output = null;
                    ownsRT = false;
                }
            }
        }

        if (output == null)
        {
            // Output uses Linear read/write while scratch uses sRGB, so the Blit between them
            // converts color space.
            output = new RenderTexture(
                    reqW,
                    reqH,
                    0,
                    RenderTextureFormat.ARGB32, // very important to specify this one. ARGBHalf and FloatLinear are problematic to work with "ScreenCapture.CaptureScreenshotIntoRenderTexture(captureScratch)".
                    RenderTextureReadWrite.Linear
                )
            {
                name = "FullGameViewCapture",
                useMipMap = false,
                autoGenerateMips = false,
                antiAliasing = 1
            };

            output.filterMode = FilterMode.Bilinear;
            output.wrapMode = TextureWrapMode.Clamp;

            // Create allocates on the GPU now instead of on first use.
            output.Create();
            ownsRT = true;
        }

        // Scratch must match ScreenCapture output pixel dimensions.
        int scratchW = reqW;
        int scratchH = reqH;

        // As with output, an unowned scratch at the wrong size is kept.
        if (captureScratch != null)
        {
            if (captureScratch.width != scratchW || captureScratch.height != scratchH)
            {
                if (ownsScratch)
                {
                    captureScratch.Release();
                    Destroy(captureScratch);
                    captureScratch = null;
                    ownsScratch = false;
                }
            }
        }

        if (captureScratch == null)
        {
            captureScratch = new RenderTexture(
                scratchW,
                scratchH,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.sRGB)
            {
                name = "FullGameViewCapture_Scratch",
                useMipMap = false,
                autoGenerateMips = false,
                antiAliasing = 1
            };

            captureScratch.filterMode = FilterMode.Bilinear;
            captureScratch.wrapMode = TextureWrapMode.Clamp;
            captureScratch.Create();
            ownsScratch = true;
        }
    }
}
