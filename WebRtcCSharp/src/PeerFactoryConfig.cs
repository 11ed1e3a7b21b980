/*
 * Wraps a native factory configuration that PeerFactory.Initialize receives by pointer. It has no
 * managed properties, and its public constructor allocates a default native instance that the
 * wrapper owns and deletes on Dispose or finalization.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  public class PeerFactoryConfig : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;
    internal PeerFactoryConfig(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    internal static HandleRef getCPtr(PeerFactoryConfig obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
    ~PeerFactoryConfig() {
      Dispose(false);
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Locked so that an explicit Dispose racing the finalizer deletes the native object no more
    /// than once.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            WebRtcSwigPINVOKE.delete_PeerFactoryConfig(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }
    public PeerFactoryConfig() : this(WebRtcSwigPINVOKE.new_PeerFactoryConfig(), true) {
    }

  }

}
