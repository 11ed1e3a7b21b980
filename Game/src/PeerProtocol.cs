/*
 * Builds and parses the text commands exchanged between peers. Each command is either an exact
 * token or a fixed prefix followed by colon-separated fields. The parsers return false instead of
 * throwing on null, empty, wrongly prefixed or non-numeric input, and set their out values to
 * defaults in that case. A Build method and its matching parser must use the same prefix constant.
 */
using System;

public static class PeerProtocol
{
    public const string PrefixSetStream = "SET:";
    public const string CmdResolutionDown = "RES_DOWN";
    public const string PrefixPing = "PING_";
    public const string CmdLeave = "LEAVE";

    public const string PrefixScene = "SCN:";
    public const string PrefixComputeMode = "CM:";
    public const string PrefixRpc = "RPC:";

    public static string BuildPing(int id)
    {
        return PrefixPing + id;
    }

    public static bool TryParsePing(string s, out int id)
    {
        id = 0;
        if (string.IsNullOrEmpty(s)) return false;
        if (!s.StartsWith(PrefixPing, StringComparison.Ordinal)) return false;
        string rest = s.Substring(PrefixPing.Length);
        // "PING_42" yields 42, while "PING_" or "PING_x" return false with id set to 0.
        return int.TryParse(rest, out id);
    }

    public static string BuildLeave()
    {
        return CmdLeave;
    }

    public static bool IsLeave(string s)
    {
        return s == CmdLeave;
    }

    public static string BuildScene(string sceneName)
    {
        return PrefixScene + sceneName;
    }

    public static bool TryParseScene(string s, out string sceneName)
    {
        sceneName = null;
        if (string.IsNullOrEmpty(s)) return false;
        if (!s.StartsWith(PrefixScene, StringComparison.Ordinal)) return false;
        sceneName = s.Substring(PrefixScene.Length);
        // "SCN:" alone returns false even though the prefix matched.
        return !string.IsNullOrEmpty(sceneName);
    }

    public static string BuildComputeMode(ComputeMode mode)
    {
        return PrefixComputeMode + mode.ToString();
    }

    public static bool TryParseComputeMode(string s, out ComputeMode mode)
    {
        mode = ComputeMode.Unknown;
        if (string.IsNullOrEmpty(s)) return false;
        if (!s.StartsWith(PrefixComputeMode, StringComparison.Ordinal)) return false;
        string rest = s.Substring(PrefixComputeMode.Length);
        // This overload is case-sensitive and also accepts numeric text, so "CM:1" parses to
        // whichever member has value 1.
        return Enum.TryParse(rest, out mode);
    }

    /// <summary>functionName must contain no ':' (use Utility.CloneInvocationHelper.ConvertToStringArray).</summary>
    public static string BuildRpc(string functionName, string argString)
    {
        // For example, ("Fire", "a") gives "RPC:Fire:a", while empty args give "RPC:Fire" with no
        // trailing colon.
        if (string.IsNullOrEmpty(argString))
            return PrefixRpc + functionName;
        return PrefixRpc + functionName + ":" + argString;
    }

    public static bool TryStripRpcPrefix(string s, out string withoutPrefix)
    {
        withoutPrefix = null;
        if (string.IsNullOrEmpty(s)) return false;
        if (!s.StartsWith(PrefixRpc, StringComparison.Ordinal)) return false;
        // The remainder is returned whole, so splitting the name from the args is up to the
        // caller; "RPC:" succeeds with an empty string.
        withoutPrefix = s.Substring(PrefixRpc.Length);
        return true;
    }

    public static string BuildSetStream(int width, int height, int fps, int appFps)
    {
        // appFps of zero or less is left out: (1280,720,30,0) gives "SET:1280:720:30", and with 60
        // it gives "SET:1280:720:30:60".
        if (appFps > 0)
            return PrefixSetStream + width + ":" + height + ":" + fps + ":" + appFps;
        return PrefixSetStream + width + ":" + height + ":" + fps;
    }

    /// <summary>appFps is 0 when omitted (3-part SET).</summary>
    public static bool TryParseSetStream(string s, out int width, out int height, out int fps, out int appFps)
    {
        width = height = fps = appFps = 0;
        if (string.IsNullOrEmpty(s)) return false;
        if (!s.StartsWith(PrefixSetStream, StringComparison.Ordinal)) return false;
        // Because the prefix ends in a colon, parts[0] is "SET" and a three-field message splits
        // into 4 parts.
        string[] parts = s.Split(':');
        if (parts.Length < 4) return false;
        if (!int.TryParse(parts[1], out width)) return false;
        if (!int.TryParse(parts[2], out height)) return false;
        if (!int.TryParse(parts[3], out fps)) return false;
        // A non-numeric fifth field leaves appFps at 0 but still returns true, and any parts
        // beyond the fifth are ignored.
        if (parts.Length >= 5) int.TryParse(parts[4], out appFps);
        return true;
    }
}
