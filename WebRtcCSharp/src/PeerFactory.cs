/*
 * Creates the native factory and, through it, peers, media streams, device lists and audio and
 * video handles. Create returns a wrapper that owns the native factory, and Initialize passes a
 * PeerFactoryConfig to it. Each instance method calls the native side with the factory pointer,
 * wraps any returned pointer in a wrapper that owns it, and then rethrows any exception the native
 * call left pending. Config objects are handed over only by pointer, so callers keep ownership and
 * dispose them themselves.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  public class PeerFactory : IDisposable {
    private HandleRef swigCPtr;
    /// <summary>
    /// True while this wrapper owns the native factory; it is cleared before the delete so the
    /// delete happens once.
    /// </summary>
    private bool swigCMemOwnBase;
    internal PeerFactory(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwnBase = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    ~PeerFactory() {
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
            WebRtcSwigPINVOKE.delete_PeerFactory(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    /// <summary>
    /// When a native exception is pending, it is thrown after the call returns and ret is
    /// discarded.
    /// </summary>
    public virtual bool Initialize(PeerFactoryConfig config) {
      bool ret = WebRtcSwigPINVOKE.PeerFactory_Initialize__SWIG_0(swigCPtr, PeerFactoryConfig.getCPtr(config));
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The returned PollingPeer owns its native peer and must be disposed, and a zero pointer
    /// yields null. Both config objects stay owned by the caller.
    /// </summary>
    public virtual PollingPeer CreatePollingPeer(PeerConfig configuration, MediaConfig mediaConfig, bool supportRenegotiation) {
      IntPtr cPtr = WebRtcSwigPINVOKE.PeerFactory_CreatePollingPeer(swigCPtr, PeerConfig.getCPtr(configuration), MediaConfig.getCPtr(mediaConfig), supportRenegotiation);
      PollingPeer ret = (cPtr == IntPtr.Zero) ? null : new PollingPeer(cPtr, true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Returns an owning stream wrapper, or null for a zero pointer. The media config and audio
    /// options are passed only by pointer.
    /// </summary>
    public virtual IPollingMediaStream CreatePollingMediaStream(MediaConfig mediaConfig, AudioOptions options) {
      IntPtr cPtr = WebRtcSwigPINVOKE.PeerFactory_CreatePollingMediaStream(swigCPtr, MediaConfig.getCPtr(mediaConfig), AudioOptions.getCPtr(options));
      IPollingMediaStream ret = (cPtr == IntPtr.Zero) ? null : new IPollingMediaStream(cPtr, true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual StringVector GetVideoDevices() {
      // Unlike the other getters, this one has no zero-pointer check, so the caller always gets a
      // StringVector that owns what the native call returned.
      StringVector ret = new StringVector(WebRtcSwigPINVOKE.PeerFactory_GetVideoDevices(swigCPtr), true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Each call wraps the returned pointer in a new owning wrapper, and disposing that wrapper
    /// deletes the native object it holds.
    /// </summary>
    public virtual VideoInput GetVideoInput() {
      IntPtr cPtr = WebRtcSwigPINVOKE.PeerFactory_GetVideoInput(swigCPtr);
      VideoInput ret = (cPtr == IntPtr.Zero) ? null : new VideoInput(cPtr, true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual AudioInput GetAudioInput() {
      IntPtr cPtr = WebRtcSwigPINVOKE.PeerFactory_GetAudioInput(swigCPtr);
      AudioInput ret = (cPtr == IntPtr.Zero) ? null : new AudioInput(cPtr, true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual AudioOutput GetAudioOutput() {
      IntPtr cPtr = WebRtcSwigPINVOKE.PeerFactory_GetAudioOutput(swigCPtr);
      AudioOutput ret = (cPtr == IntPtr.Zero) ? null : new AudioOutput(cPtr, true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public virtual AudioManager GetAudioManager() {
      IntPtr cPtr = WebRtcSwigPINVOKE.PeerFactory_GetAudioManager(swigCPtr);
      AudioManager ret = (cPtr == IntPtr.Zero) ? null : new AudioManager(cPtr, true);
      if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// A zero pointer from native creation yields null rather than an exception, so callers must
    /// check the result.
    /// </summary>
    public static PeerFactory Create() {
      IntPtr cPtr = WebRtcSwigPINVOKE.PeerFactory_Create();
      return (cPtr == IntPtr.Zero) ? null : new PeerFactory(cPtr, true);
    }

  }

}
