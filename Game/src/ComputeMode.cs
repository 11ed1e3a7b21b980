/// <summary>
/// Where a user's game is computed. Unknown comes first so that it is the parse default.
/// </summary>
public enum ComputeMode
{
    Unknown,
    Cloud
}
