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
}
