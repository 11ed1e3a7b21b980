/*
 * Severities run from most verbose (0) to none (4); INFO, WARNING and LERROR are aliases.
 */
namespace WebRtcCSharp {
public enum LoggingSeverity {
    LS_VERBOSE,
    LS_INFO,
    LS_WARNING,
    LS_ERROR,
    LS_NONE,
    INFO = LS_INFO,
    WARNING = LS_WARNING,
    LERROR = LS_ERROR,
}

}
