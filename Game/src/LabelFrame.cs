/*
 * One entry of a SensorNetworkFrame's rigidBodyLabels: index, center and visibility.
 */
using System;
using UnityEngine;

[Serializable]
public struct LabelFrame
{
    public int index;
    public Vector2 center;
    public bool visible;
}
