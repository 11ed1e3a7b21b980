/*
 * One entry of a SensorNetworkFrame's sensorValues array, keyed by index.
 */
using System;

[Serializable]
public struct SensorValueFrame
{
    public int index;
    public float displayValue;
    public int prefixIndex;
}
