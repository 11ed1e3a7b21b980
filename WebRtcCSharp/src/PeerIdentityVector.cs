/*
 * Presents a native list of peer identities as a read-only indexed collection that foreach can
 * walk. Count and the indexer call into the native list on every access, and each item comes back
 * as a new PeerIdentity that does not own its native element. The nested enumerator records the
 * count when it is created and stops early if the count later differs, which is its only check for
 * a changed collection.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  using System.Collections;
  using System.Collections.Generic;
  public class PeerIdentityVector : IDisposable, IEnumerable, IEnumerable<PeerIdentity>
 {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;
    internal PeerIdentityVector(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    ~PeerIdentityVector() {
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
            WebRtcSwigPINVOKE.delete_PeerIdentityVector(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }
    /// <summary>
    /// Returns a fresh non-owning wrapper each time, so two reads of the same index give distinct
    /// objects over one native element.
    /// </summary>
    public PeerIdentity this[int index] {
      get {return getitem(index);}
    }

    public int Count {
      // The native size is unsigned, so a size above int.MaxValue would wrap to a negative Count
      // under this unchecked cast.
      get {return (int)size();}
    }

    IEnumerator<PeerIdentity> IEnumerable<PeerIdentity>.GetEnumerator() {
      return new PeerIdentityVectorEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new PeerIdentityVectorEnumerator(this);
    }

    public sealed class PeerIdentityVectorEnumerator : System.Collections.IEnumerator, IEnumerator<PeerIdentity>
 {
      private PeerIdentityVector collectionRef;
      private int currentIndex;
      private object currentObject;
      private int currentSize;
      /// <summary>
      /// currentSize keeps the count at creation, and MoveNext and Reset compare the live count
      /// against it.
      /// </summary>
      public PeerIdentityVectorEnumerator(PeerIdentityVector collection) {
        collectionRef = collection;
        currentIndex = -1;
        currentObject = null;
        currentSize = collectionRef.Count;
      }

      // Type-safe iterator Current.
      public PeerIdentity Current {
        get {
          if (currentIndex == -1)
            throw new InvalidOperationException("Enumeration not started.");
          if (currentIndex > currentSize - 1)
            throw new InvalidOperationException("Enumeration finished.");
          // currentObject is null again after any MoveNext that returned false, so this check also
          // fires once iteration has run past the last item.
          if (currentObject == null)
            throw new InvalidOperationException("Collection modified.");
          return (PeerIdentity)currentObject;
        }
      }

      // Type-unsafe IEnumerator.Current
      object IEnumerator.Current {
        get {
          return Current;
        }
      }
      public bool MoveNext() {
        int size = collectionRef.Count;
        // Example with three items: the first three calls move to indexes 0, 1 and 2, and the
        // fourth finds 3 < 3 false and returns false. A changed size also returns false, which
        // ends the loop without an exception.
        bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
        if (moveOkay) {
          currentIndex++;
          // Goes through the indexer, so each step makes one native call for the item in addition
          // to the one for Count.
          currentObject = collectionRef[currentIndex];
        } else {
          currentObject = null;
        }
        return moveOkay;
      }

      /// <summary>
      /// The rewind takes place before the size check, so the enumerator is already reset when the
      /// exception is thrown.
      /// </summary>
      public void Reset() {
        currentIndex = -1;
        currentObject = null;
        if (collectionRef.Count != currentSize) {
          throw new InvalidOperationException("Collection modified.");
        }
      }

      public void Dispose() {
        currentIndex = -1;
        currentObject = null;
      }
    }

    private uint size() {
      return WebRtcSwigPINVOKE.PeerIdentityVector_size(swigCPtr);
    }

    private PeerIdentity getitem(int index) {
      // The wrapper is built without ownership, so disposing the item never deletes the element.
      // Any error the native call left pending is thrown after the wrapper is built.
      PeerIdentity ret = new PeerIdentity(WebRtcSwigPINVOKE.PeerIdentityVector_getitem(swigCPtr, index), false);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

  }

}
