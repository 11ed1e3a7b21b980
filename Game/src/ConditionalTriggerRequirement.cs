/// <summary>
/// All: every enabled check must match. Any: one matching check is enough.
/// </summary>
public enum ConditionalTriggerRequirement
{
    All,
    Any
}
