/*
 * Static entry points that forward to the native WebRtcSwigPINVOKE layer for version queries, log
 * routing, and allocating and copying native message buffers.
 */
namespace WebRtcCSharp {
public class WebRtcWrap {
  public static string GetWebRtcVersion() {
    return WebRtcSwigPINVOKE.WebRtcWrap_GetWebRtcVersion();
  }

  public static string GetVersion() {
    return WebRtcSwigPINVOKE.WebRtcWrap_GetVersion();
  }

  public static bool IsDebugBuild() {
    return WebRtcSwigPINVOKE.WebRtcWrap_IsDebugBuild();
  }

  /// <summary>
  /// min_sev crosses as its integer enum value; keep the delegate referenced while native code may
  /// still call it, or it can be garbage collected.
  /// </summary>
  public static void SetLogCallback(LogCallback stream, LoggingSeverity min_sev) {
    WebRtcSwigPINVOKE.WebRtcWrap_SetLogCallback(stream, (int)min_sev);
  }

  public static void ResetLogCallback() {
    WebRtcSwigPINVOKE.WebRtcWrap_ResetLogCallback();
  }

  public static void SetDebugLogLevel(LoggingSeverity min_sev) {
    WebRtcSwigPINVOKE.WebRtcWrap_SetDebugLogLevel((int)min_sev);
  }

  public static MessageBuffer Alloc(uint byteSize) {
    return new MessageBuffer(WebRtcSwigPINVOKE.WebRtcWrap_Alloc(byteSize), true);
  }

  public static void Copy(MessageBuffer inputBuffer, byte[] outputBuffer, uint outputLength) {
    WebRtcSwigPINVOKE.WebRtcWrap_Copy__SWIG_0(MessageBuffer.getCPtr(inputBuffer), outputBuffer, outputLength);
    // Errors raised during the native copy are queued rather than thrown across the boundary, so
    // they are rethrown here.
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
