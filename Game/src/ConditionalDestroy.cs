/*
 * Every frame it calls MatchesOnce with its inspector settings and destroys its own GameObject if
 * that single evaluation matches; once an evaluation has been made without a match, later frames
 * do nothing.
 */
using UnityEngine;

public class ConditionalDestroy : ConditionalBase
{
    [Tooltip("True = compare against this peer's role & compute mode. False = compare against the remote peer.")]
    public bool useSelfContext = false;

    public PeerRole role;
    public ComputeMode computeMode;

    [Tooltip("Set false to ignore role checks for this conditional.")]
    public bool checkRole = true;

    [Tooltip("Set false to ignore compute mode checks for this conditional.")]
    public bool checkComputeMode = true;

    void Update()
    {
        if (MatchesOnce(useSelfContext, role, computeMode, checkRole, checkComputeMode)) Destroy(gameObject);
    }
}
