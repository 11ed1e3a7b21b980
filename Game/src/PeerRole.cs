/// <summary>
/// Which side of the stream an app plays: the host renders and streams, the user watches and sends
/// commands.
/// </summary>
public enum PeerRole
{
    Host,
    User
}
