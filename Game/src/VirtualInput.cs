using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Input values the remote side sets by name, sent as "VI:name:value".
/// </summary>
public static class VirtualInput
{
    public const string Prefix = "VI:";

    private static readonly Dictionary<string, float> _values = new Dictionary<string, float>();

    public static bool TryApplyFromNetworkString(string s)
    {
        if (string.IsNullOrEmpty(s) || !s.StartsWith(Prefix, StringComparison.Ordinal)) return false;
        string rest = s.Substring(Prefix.Length);
        int split = rest.LastIndexOf(':');
        if (split <= 0) return false;
        if (!float.TryParse(rest.Substring(split + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return false;

        _values[rest.Substring(0, split)] = value;
        return true;
    }

    /// <summary>
    /// The value last set under name, or 0.
    /// </summary>
    public static float GetValue(string name) => _values.TryGetValue(name, out float value) ? value : 0f;

    public static void Reset()
    {
        _values.Clear();
    }
}
