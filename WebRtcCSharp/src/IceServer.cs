/*
 * Wraps a native ICE server entry. urls exposes its native string vector, while username and
 * password are read and written through native calls that rethrow any pending native exception.
 * The public constructor creates an entry this wrapper owns, and IceServers.Add passes it on
 * through getCPtr.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class IceServer : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal IceServer(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so callers can pass a missing server without a null check of their
  /// own.
  /// </summary>
  internal static HandleRef getCPtr(IceServer obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IceServer() {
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
          WebRtcSwigPINVOKE.delete_IceServer(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// The StringVector is created without ownership, so disposing it frees nothing. A zero native
  /// pointer gives null.
  /// </summary>
  public StringVector urls {
    get {
      IntPtr cPtr = WebRtcSwigPINVOKE.IceServer_urls_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new StringVector(cPtr, false);
    }
  }

  public string username {
    set {
      WebRtcSwigPINVOKE.IceServer_username_set(swigCPtr, value);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      string ret = WebRtcSwigPINVOKE.IceServer_username_get(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public string password {
    set {
      WebRtcSwigPINVOKE.IceServer_password_set(swigCPtr, value);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      string ret = WebRtcSwigPINVOKE.IceServer_password_get(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public IceServer() : this(WebRtcSwigPINVOKE.new_IceServer(), true) {
  }

}

}
