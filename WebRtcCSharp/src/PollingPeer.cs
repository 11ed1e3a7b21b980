/*
 * Exposes a native peer connection that has no managed events or callbacks. Results come back only
 * as return values of calls such as HasSignalingMessage, DequeueSignalingMessage,
 * DequeueDataChannelMessage, DequeueNegotiationNeeded and DequeueStats. Signaling text leaves
 * through DequeueSignalingMessage and enters through AddSignalingMessage, and carrying it between
 * peers is left to the caller. Every method forwards to the native peer with this wrapper's
 * pointer and rethrows any exception the native call left pending. The native peer is deleted when
 * an owning wrapper is disposed or finalized.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  public class PollingPeer : IDisposable {
    private HandleRef swigCPtr;
    /// <summary>
    /// True when this wrapper owns the native peer, as with peers returned by
    /// PeerFactory.CreatePollingPeer.
    /// </summary>
    private bool swigCMemOwnBase;
    internal PollingPeer(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwnBase = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    ~PollingPeer() {
      Dispose(false);
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwnBase) {
            swigCMemOwnBase = false;
            WebRtcSwigPINVOKE.delete_PollingPeer(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    public virtual void CreateOffer() {
      WebRtcSwigPINVOKE.PollingPeer_CreateOffer(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    public virtual void Update() {
      WebRtcSwigPINVOKE.PollingPeer_Update(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    public virtual void Cleanup() {
      WebRtcSwigPINVOKE.PollingPeer_Cleanup(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    public virtual void Close() {
      WebRtcSwigPINVOKE.PollingPeer_Close(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    public virtual void RestartIce() {
      WebRtcSwigPINVOKE.PollingPeer_RestartIce(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// The native integer is cast straight to the enum with no validation, so an out-of-range value
    /// gives an unnamed ConnectionState rather than an error.
    /// </summary>
    public virtual ConnectionState GetConnectionState() {
      ConnectionState ret = (ConnectionState)WebRtcSwigPINVOKE.PollingPeer_GetConnectionState(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual bool HasSignalingMessage() {
      bool ret = WebRtcSwigPINVOKE.PollingPeer_HasSignalingMessage(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Returns the string the native call marshals back, unless a pending native exception is
    /// thrown first.
    /// </summary>
    public virtual string DequeueSignalingMessage() {
      string ret = WebRtcSwigPINVOKE.PollingPeer_DequeueSignalingMessage(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual void AddSignalingMessage(string msg) {
      WebRtcSwigPINVOKE.PollingPeer_AddSignalingMessage(swigCPtr, msg);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    public virtual void CreateDataChannel(string label, bool reliable) {
      WebRtcSwigPINVOKE.PollingPeer_CreateDataChannel(swigCPtr, label, reliable);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    public virtual int CountOpenedDataChannels() {
      int ret = WebRtcSwigPINVOKE.PollingPeer_CountOpenedDataChannels(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Because index is passed by ref, its value after the call is whatever the native side left in
    /// it. The buffer is passed only by pointer and stays owned by the caller.
    /// </summary>
    public virtual bool DequeueDataChannelMessage(ref int index, MessageBuffer buffer) {
      bool ret = WebRtcSwigPINVOKE.PollingPeer_DequeueDataChannelMessage(swigCPtr, ref index, MessageBuffer.getCPtr(buffer));
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual string GetDataChannelLabel(int index) {
      string ret = WebRtcSwigPINVOKE.PollingPeer_GetDataChannelLabel(swigCPtr, index);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The whole array goes to native code along with offset and length. Nothing here checks that
    /// offset plus length lies within inputBuffer, so callers must keep it in range.
    /// </summary>
    public virtual bool Send(int index, byte[] inputBuffer, uint offset, uint length) {
      bool ret = WebRtcSwigPINVOKE.PollingPeer_Send(swigCPtr, index, inputBuffer, offset, length);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual bool DequeueNegotiationNeeded() {
      bool ret = WebRtcSwigPINVOKE.PollingPeer_DequeueNegotiationNeeded(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Returns a new owning wrapper on each call, or null for a zero pointer; disposing it deletes
    /// the native object it was given.
    /// </summary>
    public virtual IPollingMediaStream GetRemoteStream() {
      IntPtr cPtr = WebRtcSwigPINVOKE.PollingPeer_GetRemoteStream(swigCPtr);
      IPollingMediaStream ret = (cPtr == IntPtr.Zero) ? null : new IPollingMediaStream(cPtr, true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The stream is passed only by pointer, so the caller keeps ownership; a null stream becomes a
    /// zero pointer.
    /// </summary>
    public virtual void ReplaceLocalStream(IPollingMediaStream stream) {
      WebRtcSwigPINVOKE.PollingPeer_ReplaceLocalStream(swigCPtr, IPollingMediaStream.getCPtr(stream));
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    }

    public virtual string DequeueStats() {
      string ret = WebRtcSwigPINVOKE.PollingPeer_DequeueStats(swigCPtr);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Members number 0 to 7 in declaration order, and GetConnectionState relies on this numbering
    /// matching the native values.
    /// </summary>
    public enum ConnectionState {
      Invalid,
      Initialized,
      Connecting,
      Connected,
      Disconnecting,
      Disconnected,
      Destroying,
      Destroyed
    }

  }

}
