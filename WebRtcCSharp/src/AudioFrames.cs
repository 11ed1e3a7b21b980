/*
 * Holds a pointer to a native block of audio frames and reads its channel count, frame count,
 * sample rate and array length through native calls, while GetData copies the samples into a short
 * array the caller supplies. After each native call, any exception the native side left pending is
 * rethrown here.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class AudioFrames : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal AudioFrames(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~AudioFrames() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The ownership flag is cleared before the delete and the handle is zeroed after it. A second
  /// Dispose, or the finalizer running after Dispose, therefore does nothing, and the native object
  /// is deleted at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          WebRtcSwigPINVOKE.delete_AudioFrames(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public uint GetNumberOfChannels() {
    uint ret = WebRtcSwigPINVOKE.AudioFrames_GetNumberOfChannels(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public uint GetNumberOfFrames() {
    uint ret = WebRtcSwigPINVOKE.AudioFrames_GetNumberOfFrames(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int GetSampleRate() {
    int ret = WebRtcSwigPINVOKE.AudioFrames_GetSampleRate(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public uint GetArrayLength() {
    uint ret = WebRtcSwigPINVOKE.AudioFrames_GetArrayLength(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the native call's bool. array_len is passed as given and is not taken from
  /// array_ptr.Length.
  /// </summary>
  public bool GetData(short[] array_ptr, uint array_len) {
    bool ret = WebRtcSwigPINVOKE.AudioFrames_GetData(swigCPtr, array_ptr, array_len);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
