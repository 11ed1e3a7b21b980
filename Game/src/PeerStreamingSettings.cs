using System;

/// <summary>
/// Streaming settings of a peer as set in the inspector; VideoDowngradeOrder lists the quality
/// steps taken one at a time on each resolution-down request.
/// </summary>
[Serializable]
public class PeerStreamingSettings
{
    public StreamingSettings streaming;
    public QualityConfig defaultQualityConfig;
    public NetworkAdvancedSettings advancedNetwork;
    public MediaAdvancedSettings advancedMedia;
    public QualityConfig[] VideoDowngradeOrder;
}
