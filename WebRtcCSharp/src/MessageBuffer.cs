/*
 * Wraps a native message buffer that PollingPeer.DequeueDataChannelMessage takes by pointer. The
 * only thing managed code can ask of it is its size, and the native object is deleted only when
 * the wrapper owns it.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  public class MessageBuffer : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;
    internal MessageBuffer(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    internal static HandleRef getCPtr(MessageBuffer obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
    ~MessageBuffer() {
      Dispose(false);
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Runs under a lock and zeroes the handle, so a Dispose racing the finalizer frees the buffer
    /// at most once.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            WebRtcSwigPINVOKE.delete_MessageBuffer(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    /// <summary>
    /// Queried from the native object on every call and never cached in managed code.
    /// </summary>
    public uint size() {
      return WebRtcSwigPINVOKE.MessageBuffer_size(swigCPtr);
    }

  }

}
