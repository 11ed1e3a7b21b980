/*
 * Wraps a native list of IceServer entries with Add, an indexer and Count. A nested enumerator
 * makes the list enumerable by reading items one index at a time through native calls. Each read
 * creates a new IceServer wrapper that does not own its native item, so disposing it frees
 * nothing. Only the list itself is freed, and only when this wrapper owns it.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

public class IceServers : IDisposable, global::System.Collections.IEnumerable, global::System.Collections.Generic.IEnumerable<IceServer> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal IceServers(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~IceServers() {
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
          WebRtcSwigPINVOKE.delete_IceServers(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  global::System.Collections.Generic.IEnumerator<IceServer> global::System.Collections.Generic.IEnumerable<IceServer>.GetEnumerator() {
    return new IceServersEnumerator(this);
  }

  global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() {
    return new IceServersEnumerator(this);
  }

  /// <summary>
  /// foreach picks this public, typed GetEnumerator, and the two explicit interface versions return
  /// the same kind of enumerator.
  /// </summary>
  public IceServersEnumerator GetEnumerator() {
    return new IceServersEnumerator(this);
  }

  public sealed class IceServersEnumerator : global::System.Collections.IEnumerator, global::System.Collections.Generic.IEnumerator<IceServer>, IDisposable
  {
    private IceServers collectionRef;
    private int currentIndex;
    private object currentObject;
    private int currentSize;

    /// <summary>
    /// currentSize takes a snapshot of Count once. MoveNext and Reset compare against it to detect
    /// that the list has changed.
    /// </summary>
    public IceServersEnumerator(IceServers collection) {
      collectionRef = collection;
      currentIndex = -1;
      currentObject = null;
      currentSize = collectionRef.Count;
    }

    public IceServer Current {
      get {
        if (currentIndex == -1)
          throw new InvalidOperationException("Enumeration not started.");
        if (currentIndex > currentSize - 1)
          throw new InvalidOperationException("Enumeration finished.");
        if (currentObject == null)
          throw new InvalidOperationException("Collection modified.");
        return (IceServer)currentObject;
      }
    }

    object global::System.Collections.IEnumerator.Current {
      get {
        return Current;
      }
    }

    /// <summary>
    /// Advances only while the next index is below the size and the size still equals the snapshot.
    /// With Count 3, the first three calls set the index to 0, 1 and 2 and return true. On the
    /// fourth call the test 3 &lt; 3 fails, currentObject is cleared and false is returned.
    /// </summary>
    public bool MoveNext() {
      int size = collectionRef.Count;
      bool moveOkay = (currentIndex + 1 < size) && (size == currentSize);
      if (moveOkay) {
        currentIndex++;
        currentObject = collectionRef[currentIndex];
      } else {
        currentObject = null;
      }
      return moveOkay;
    }

    /// <summary>
    /// Index and current object are reset before the size check, so even when it throws the
    /// enumerator is back at its start.
    /// </summary>
    public void Reset() {
      currentIndex = -1;
      currentObject = null;
      if (collectionRef.Count != currentSize) {
        throw new InvalidOperationException("Collection modified.");
      }
    }

    /// <summary>
    /// Only resets the enumerator's own state; the collection is not disposed.
    /// </summary>
    public void Dispose() {
        currentIndex = -1;
        currentObject = null;
    }
  }

  public IceServer this[int index]  {
    get {
      return getitem(index);
    }
  }

  public int Count {
    get {
      // The native size is a uint and is cast to int here.
      return (int)size();
    }
  }

  public void Add(IceServer x) {
    WebRtcSwigPINVOKE.IceServers_Add(swigCPtr, IceServer.getCPtr(x));
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  private uint size() {
    return WebRtcSwigPINVOKE.IceServers_size(swigCPtr);
  }

  private IceServer getitem(int index) {
    IceServer ret = new IceServer(WebRtcSwigPINVOKE.IceServers_getitem(swigCPtr, index), false);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
