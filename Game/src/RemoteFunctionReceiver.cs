using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the functions the remote side calls by name, and takes the sensor frames it sends.
/// </summary>
public class RemoteFunctionReceiver : MonoBehaviour
{
    public static RemoteFunctionReceiver Instance { get; private set; }

    private readonly Dictionary<string, Action<string>> _handlers = new Dictionary<string, Action<string>>();

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Register(string functionName, Action<string> handler)
    {
        _handlers[functionName] = handler;
    }

    /// <summary>
    /// "name:args" calls the handler registered under name with args; "name" alone with "".
    /// </summary>
    public void ProcessMessage(string message)
    {
        if (string.IsNullOrEmpty(message)) return;
        int split = message.IndexOf(':');
        string functionName = split < 0 ? message : message.Substring(0, split);
        string args = split < 0 ? "" : message.Substring(split + 1);

        if (_handlers.TryGetValue(functionName, out var handler))
        {
            handler(args);
        }
        else
        {
            Debug.LogWarning("[RemoteFunctionReceiver] No handler for " + functionName);
        }
    }

    /// <summary>
    /// A serialized sensor frame goes into the shared remote buffer; anything else is not taken.
    /// </summary>
    public static bool TryProcessBinaryPayload(byte[] data)
    {
        if (!SensorNetworkFrameSerializer.TryDeserialize(data, out var frame)) return false;

        var coms = ComsManager.Instance;
        if (coms != null) coms.remoteBufferManager.PushSensorFrame(frame);
        return true;
    }
}
