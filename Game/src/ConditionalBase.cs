using UnityEngine;

/// <summary>
/// Shared switches for the conditional components; conditionalEnabled shows as "Enabled" in the
/// inspector.
/// </summary>
public abstract class ConditionalBase : MonoBehaviour
{
    public ConditionalTriggerRequirement triggerRequirement;

    [InspectorName("Enabled")]
    public bool conditionalEnabled = true;

    private bool _evaluated;

    /// <summary>
    /// Once the role and compute mode of the chosen context are known (self: this app's; remote:
    /// the other role and, on the host, the user's reported mode), evaluates the enabled checks
    /// once: all must pass, or one is enough. True only on that one evaluation, when it matches.
    /// </summary>
    protected bool MatchesOnce(bool useSelfContext, PeerRole role, ComputeMode computeMode, bool checkRole, bool checkComputeMode)
    {
        var coms = ComsManager.Instance;
        if (_evaluated || !conditionalEnabled || coms == null) return false;

        PeerRole contextRole = useSelfContext == coms.IsHost() ? PeerRole.Host : PeerRole.User;
        ComputeMode contextMode = useSelfContext ? coms.GetComputeMode()
            : coms.IsHost() ? coms.userComputeModeFromPeer : ComputeMode.Unknown;
        if (checkComputeMode && contextMode == ComputeMode.Unknown) return false;

        _evaluated = true;
        bool roleOk = contextRole == role;
        bool modeOk = contextMode == computeMode;
        return triggerRequirement == ConditionalTriggerRequirement.All
            ? (!checkRole || roleOk) && (!checkComputeMode || modeOk)
            : (checkRole && roleOk) || (checkComputeMode && modeOk);
    }
}
