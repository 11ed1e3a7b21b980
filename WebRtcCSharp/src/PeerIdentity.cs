/*
 * Wraps a native identity made of a group id and a peer id, both read and written directly on the
 * native object with no managed copy. PeerConfig.identity takes it by pointer, and
 * PeerIdentityVector hands out instances that do not own their native element.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  public class PeerIdentity : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;
    internal PeerIdentity(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    internal static HandleRef getCPtr(PeerIdentity obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
    ~PeerIdentity() {
      Dispose(false);
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            WebRtcSwigPINVOKE.delete_PeerIdentity(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }
    /// <summary>
    /// Each get and set crosses into native code, and no range check is made on the managed side.
    /// </summary>
    public int groupId {
      set {
        WebRtcSwigPINVOKE.PeerIdentity_groupId_set(swigCPtr, value);
      } 
      get {
        return WebRtcSwigPINVOKE.PeerIdentity_groupId_get(swigCPtr);
      } 
    }

    public int peerId {
      set {
        WebRtcSwigPINVOKE.PeerIdentity_peerId_set(swigCPtr, value);
      } 
      get {
        return WebRtcSwigPINVOKE.PeerIdentity_peerId_get(swigCPtr);
      } 
    }

    /// <summary>
    /// Creates a default native identity and owns it.
    /// </summary>
    public PeerIdentity() : this(WebRtcSwigPINVOKE.new_PeerIdentity__SWIG_0(), true) {
    }

  }

}
