/*
 * Holds a native video frame handed out by IPollingMediaStream.GetFrame. It reads the frame's
 * width, height and rotation, and writes its pixels into caller-supplied buffers when
 * ToBufferI420p is called. Disposing frees the frame when this wrapper owns it.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class LazyFrame : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal LazyFrame(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~LazyFrame() {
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
          WebRtcSwigPINVOKE.delete_LazyFrame(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int GetWidth() {
    int ret = WebRtcSwigPINVOKE.LazyFrame_GetWidth(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int GetHeight() {
    int ret = WebRtcSwigPINVOKE.LazyFrame_GetHeight(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int GetRotation() {
    int ret = WebRtcSwigPINVOKE.LazyFrame_GetRotation(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Writes the Y, U and V planes into three caller-owned buffers, each with its own row stride. In
  /// I420 the U and V planes are half width and half height, so at the tightest strides a 640x480
  /// frame needs 640x480 bytes for Y and 320x240 bytes each for U and V.
  /// </summary>
  public void ToBufferI420p(IntPtr dst_y, int dst_stride_y, IntPtr dst_u, int dst_stride_u, IntPtr dst_v, int dst_stride_v) {
    WebRtcSwigPINVOKE.LazyFrame_ToBufferI420p(swigCPtr, dst_y, dst_stride_y, dst_u, dst_stride_u, dst_v, dst_stride_v);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
