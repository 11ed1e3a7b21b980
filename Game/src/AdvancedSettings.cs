/// <summary>
/// Serializable settings holders for video size limits, content hint and preferred codecs, and for
/// a conference flag and ICE restart limit.
/// </summary>
[System.Serializable]
public class MediaAdvancedSettings
{
    public int minWidth;
    public int minHeight;
    public int maxWidth;
    public int maxHeight;
    public VideoContentHintOption contentHint = VideoContentHintOption.Motion;
    
    public string[] preferredVideoCodecs;
}

[System.Serializable]
public class NetworkAdvancedSettings
{
    public bool isConference = false;
    public int maxIceRestart;
}
