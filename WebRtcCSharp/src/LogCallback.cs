/*
 * Log message callback; the message arrives marshaled as an ANSI C string.
 */
namespace WebRtcCSharp {
using System.Runtime.InteropServices;

public delegate void LogCallback([MarshalAs(UnmanagedType.LPStr)] string msg);

}
