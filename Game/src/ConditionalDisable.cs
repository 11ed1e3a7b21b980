/*
 * Every frame it calls MatchesOnce with its inspector role and compute mode settings, and when
 * that single evaluation matches it disables each listed component. After a failed evaluation
 * later frames do nothing, and nothing here re-enables the components.
 */
using UnityEngine;

public class ConditionalDisable : ConditionalBase
{
    [Tooltip("True = compare against this peer's role & compute mode. False = compare against the remote peer.")]
    public bool useSelfContext = false;

    public PeerRole role;
    public ComputeMode computeMode;

    [Tooltip("Components that will be disabled when this conditional is met.")]
    public Behaviour[] componentsToDisable;


    [Tooltip("Set false to ignore role checks for this conditional.")]
    public bool checkRole = true;

    [Tooltip("Set false to ignore compute mode checks for this conditional.")]
    public bool checkComputeMode = true;

    // TriggerRequirement and conditionalEnabled are in ConditionalBase

    void Update()
    {
        if (!MatchesOnce(useSelfContext, role, computeMode, checkRole, checkComputeMode)) return;
        foreach (var component in componentsToDisable)
        {
            // Null entries are skipped, so an empty inspector slot does not throw.
            if (component != null) component.enabled = false;
        }
    }
}
