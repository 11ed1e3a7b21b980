using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Holds the program-wide objects and the quality scale of the render resolution.
/// </summary>
public class ProgramManager : MonoBehaviour
{
    public static ProgramManager Instance { get; private set; }

    public Main main;
    public NotificationManager notificationManager;

    [SerializeField] private float qualityScale = 1f;

    /// <summary>
    /// Main's default resolution times the quality scale; zero while there is no Main.
    /// </summary>
    public int2 ResolutionInt2 => main == null
        ? default
        : new int2((int)(main.DefaultResolution.x * qualityScale), (int)(main.DefaultResolution.y * qualityScale));

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Sets the quality scale; a scale of 0 or less is ignored. With rerender, Main renders at the
    /// new resolution at once.
    /// </summary>
    public void ApplyQualityScale(float scale, bool rerender)
    {
        if (scale <= 0f) return;
        qualityScale = scale;
        if (rerender && main != null)
        {
            main.ReRender();
        }
    }
}
