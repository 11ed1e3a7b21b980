/*
 * Wraps a native peer connection configuration that PeerFactory.CreatePollingPeer takes by
 * pointer. Its ICE server list is exposed as a non-owning wrapper over the list held by the native
 * config. The identity setter passes a PeerIdentity's native pointer to the native setter, and the
 * caller keeps ownership of that identity.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  public class PeerConfig : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;
    internal PeerConfig(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    internal static HandleRef getCPtr(PeerConfig obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
    ~PeerConfig() {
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
            WebRtcSwigPINVOKE.delete_PeerConfig(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }
    /// <summary>
    /// Each get builds a new wrapper with ownership false, so disposing it never deletes the list;
    /// a zero pointer gives null.
    /// </summary>
    public IceServers servers {
      get {
        IntPtr cPtr = WebRtcSwigPINVOKE.PeerConfig_servers_get(swigCPtr);
        return (cPtr == IntPtr.Zero) ? null : new IceServers(cPtr, false);
      }
    }

    public PeerIdentity identity {
      set {
        // A null identity reaches the native setter as a zero pointer, because getCPtr maps null
        // to IntPtr.Zero.
        WebRtcSwigPINVOKE.PeerConfig_identity_set(swigCPtr, PeerIdentity.getCPtr(value));
      } 
    }

    /// <summary>
    /// Allocates a fresh native config that this wrapper owns.
    /// </summary>
    public PeerConfig() : this(WebRtcSwigPINVOKE.new_PeerConfig(), true) {
    }

  }

}
