/*
 * Builds a native options object with six write-only boolean fields: three option values, each
 * paired with a companion property ending in _set. Each field is written by its own native call.
 * The public constructor creates and owns the native object, and getCPtr lets other wrappers pass
 * it to native calls, with null mapped to a zero handle.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class AudioOptions : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal AudioOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AudioOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~AudioOptions() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          WebRtcSwigPINVOKE.delete_AudioOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each property writes exactly one native field, so setting a value never also writes its _set
  /// companion.
  /// </summary>
  public bool echo_cancellation_set { set { WebRtcSwigPINVOKE.AudioOptions_echo_cancellation_set_set(swigCPtr, value); } } 

  public bool echo_cancellation { set { WebRtcSwigPINVOKE.AudioOptions_echo_cancellation_set(swigCPtr, value); } } 

  public bool noise_suppression_set { set { WebRtcSwigPINVOKE.AudioOptions_noise_suppression_set_set(swigCPtr, value); } } 

  public bool noise_suppression { set { WebRtcSwigPINVOKE.AudioOptions_noise_suppression_set(swigCPtr, value); } } 

  public bool auto_gain_control_set { set { WebRtcSwigPINVOKE.AudioOptions_auto_gain_control_set_set(swigCPtr, value); } } 

  public bool auto_gain_control { set { WebRtcSwigPINVOKE.AudioOptions_auto_gain_control_set(swigCPtr, value); } } 

  public AudioOptions() : this(WebRtcSwigPINVOKE.new_AudioOptions(), true) {
  }

}

}
