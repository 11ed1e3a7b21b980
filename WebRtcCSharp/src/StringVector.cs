/*
 * Wraps a native string list behind a handle: Count and the indexer read through the library, Add
 * appends, and Dispose frees the list when this wrapper owns it. After each call that can fail, a
 * pending native error is rethrown here.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native list of strings. Wrappers from getters do not own the list; GetVideoDevices returns one
/// that does.
/// </summary>
public class StringVector : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Cleared before the delete, so the list is freed at most once even if Dispose and the finalizer
  /// both reach it.
  /// </summary>
  protected bool swigCMemOwn;

  internal StringVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~StringVector() {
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
          WebRtcSwigPINVOKE.delete_StringVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string this[int index]  {
    get {
      return getitem(index);
    }
  }

  public int Count {
    get {
      // size() returns uint, and Count casts it to int.
      return (int)size();
    }
  }

  public void Add(string x) {
    WebRtcSwigPINVOKE.StringVector_Add(swigCPtr, x);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  private uint size() {
    return WebRtcSwigPINVOKE.StringVector_size(swigCPtr);
  }

  private string getitem(int index) {
    string ret = WebRtcSwigPINVOKE.StringVector_getitem(swigCPtr, index);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
