using System;
using UnityEngine;

/// <summary>
/// Says which role this app plays and holds its peer, its compute mode, the compute mode the user
/// reported, and the buffer of what arrives from the remote side.
/// </summary>
public class ComsManager : MonoBehaviour
{
    public static ComsManager Instance { get; private set; }

    public PeerRole role;
    public ComputeMode computeMode;
    public HostPeer hostPeer;
    public UserPeer userPeer;

    /// <summary>
    /// Host only: the compute mode the connected user sent.
    /// </summary>
    [NonSerialized] public ComputeMode userComputeModeFromPeer;

    public readonly RemoteBufferManager remoteBufferManager = new RemoteBufferManager();

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public bool IsHost() => role == PeerRole.Host;

    public ComputeMode GetComputeMode() => computeMode;

    public void SetUserComputeModeFromPeer(ComputeMode mode)
    {
        userComputeModeFromPeer = mode;
        Debug.Log("[ComsManager] User compute mode: " + mode);
    }
}
