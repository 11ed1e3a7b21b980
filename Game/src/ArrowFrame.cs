/*
 * One arrow of the sensor overlay, as carried in a SensorNetworkFrame's rigidBodyArrows array.
 */
using System;
using UnityEngine;

[Serializable]
public struct ArrowFrame
{
    public int index;
    public Vector2 center;
    public float rotation;
    public float radius;
    public float length;
    public float magnitude;
    public float colorFactor;
    public float hatSize;
    public bool visible;
    public string unit;
}
