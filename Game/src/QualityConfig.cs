using System;

/// <summary>
/// One quality level: the stream rate, the application rate and the scale of the render
/// resolution.
/// </summary>
[Serializable]
public struct QualityConfig
{
    public int streamFps;
    public int applicationFps;
    public float resolutionScale;
}
