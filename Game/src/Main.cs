using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Renders the game into its render textures, kept at the program resolution.
/// </summary>
public class Main : MonoBehaviour
{
    /// <summary>
    /// The frame rates the game renders at; a quality step must use one of them.
    /// </summary>
    public static readonly int[] FpsSteps = { 15, 30, 60 };

    public int TargetFrameRate = 60;
    public int2 DefaultResolution = new int2(1920, 1080);
    public bool DoUseAntiAliasing;

    public RenderTexture renderTexture;
    /// <summary>
    /// Post-processed copy, used instead of renderTexture when anti-aliasing is on.
    /// </summary>
    public RenderTexture ppRenderTexture;

    void Start()
    {
        ReRender();
    }

    /// <summary>
    /// Brings the render textures to the current program resolution.
    /// </summary>
    public void ReRender()
    {
        var pm = ProgramManager.Instance;
        int2 res = pm != null ? pm.ResolutionInt2 : DefaultResolution;
        if (res.x <= 0 || res.y <= 0) return;

        Resize(ref renderTexture, res, "Main_RenderTexture");
        if (DoUseAntiAliasing)
        {
            Resize(ref ppRenderTexture, res, "Main_PPRenderTexture");
        }
    }

    private static void Resize(ref RenderTexture rt, int2 res, string textureName)
    {
        if (rt != null && rt.width == res.x && rt.height == res.y) return;
        if (rt != null)
        {
            rt.Release();
            rt.width = res.x;
            rt.height = res.y;
        }
        else
        {
            rt = new RenderTexture(res.x, res.y, 0, RenderTextureFormat.ARGB32) { name = textureName };
        }
        rt.Create();
    }
}
