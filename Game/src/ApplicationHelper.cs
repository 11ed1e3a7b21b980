using UnityEngine;

public static class ApplicationHelper
{
    /// <summary>
    /// Caps the rate at which the application renders its frames.
    /// </summary>
    public static void SetTargetFrameRate(int fps)
    {
        Application.targetFrameRate = fps;
    }
}
