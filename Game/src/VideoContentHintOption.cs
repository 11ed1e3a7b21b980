/// <summary>
/// Content hint passed to the video encoder, as "motion", "detail" or "text".
/// </summary>
public enum VideoContentHintOption
{
    Motion,
    Detail,
    Text
}
