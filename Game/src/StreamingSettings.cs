using System;

/// <summary>
/// Size, rate and bitrate of the stream; a value of 0 or less means "use the input's own".
/// </summary>
[Serializable]
public struct StreamingSettings
{
    public int width;
    public int height;
    public int fps;
    public int birateKbits;
}
