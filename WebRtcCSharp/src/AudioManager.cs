/*
 * Exposes four boolean switches on a native audio manager: recording and the AEC, NS and AGC
 * flags. Each one is a single native call, after which any pending native exception is rethrown.
 * There are no getters, so the current state cannot be read back from this side.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class AudioManager : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal AudioManager(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~AudioManager() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Frees the native manager only when this wrapper owns it. The lock and the zeroed handle make
  /// later calls to Dispose do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          WebRtcSwigPINVOKE.delete_AudioManager(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public void SetAllowRecording(bool allowRecording) {
    WebRtcSwigPINVOKE.AudioManager_SetAllowRecording(swigCPtr, allowRecording);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetAllowAEC(bool allow) {
    WebRtcSwigPINVOKE.AudioManager_SetAllowAEC(swigCPtr, allow);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetAllowNS(bool allow) {
    WebRtcSwigPINVOKE.AudioManager_SetAllowNS(swigCPtr, allow);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetAllowAGC(bool allow) {
    WebRtcSwigPINVOKE.AudioManager_SetAllowAGC(swigCPtr, allow);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
