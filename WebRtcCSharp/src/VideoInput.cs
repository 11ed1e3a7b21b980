namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Feeds named video devices with RGBA32 frames. The methods are virtual so a subclass can
/// intercept them.
/// </summary>
public class VideoInput : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal VideoInput(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~VideoInput() {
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
          WebRtcSwigPINVOKE.delete_VideoInput(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual void AddDevice(string name, int width, int height, int fps) {
    WebRtcSwigPINVOKE.VideoInput_AddDevice(swigCPtr, name, width, height, fps);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void RemoveDevice(string name) {
    WebRtcSwigPINVOKE.VideoInput_RemoveDevice(swigCPtr, name);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// data holds length bytes of RGBA32 pixels, width * height * 4; false means no device of that
  /// name.
  /// </summary>
  public virtual bool UpdateFrame(string name, byte[] data, int length, int width, int height, int rotation, bool firstRowIsBottom) {
    bool ret = WebRtcSwigPINVOKE.VideoInput_UpdateFrame(swigCPtr, name, data, length, width, height, rotation, firstRowIsBottom);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
