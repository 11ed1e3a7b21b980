/*
 * Forwards audio input to a native object keyed by device name. AddDevice and RemoveDevice
 * register and drop a name, and UpdateFrame hands that name's samples, sample rate and channel
 * count to native code and returns its int result. The native object is freed on disposal only
 * when this wrapper owns it.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class AudioInput : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal AudioInput(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~AudioInput() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          WebRtcSwigPINVOKE.delete_AudioInput(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual void AddDevice(string name) {
    WebRtcSwigPINVOKE.AudioInput_AddDevice(swigCPtr, name);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void RemoveDevice(string name) {
    WebRtcSwigPINVOKE.AudioInput_RemoveDevice(swigCPtr, name);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// length is passed as given and is not derived from data.Length in this method.
  /// </summary>
  public virtual int UpdateFrame(string name, int sample_rate, int channels, short[] data, int length) {
    int ret = WebRtcSwigPINVOKE.AudioInput_UpdateFrame(swigCPtr, name, sample_rate, channels, data, length);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
