using System;
using UnityEngine;

/// <summary>
/// One snapshot of the sensor overlay, as SensorNetworkFrameSerializer writes and reads it.
/// </summary>
[Serializable]
public struct SensorNetworkFrame
{
    public int frameId;
    public Vector2[] rbAnchors;
    public SensorValueFrame[] sensorValues;
    public ArrowFrame[] rigidBodyArrows;
    public LabelFrame[] rigidBodyLabels;
}
