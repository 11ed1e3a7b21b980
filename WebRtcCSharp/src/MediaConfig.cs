/*
 * Wraps a native media configuration object so that managed code can fill in capture and encoding
 * options and then pass it to PeerFactory by pointer. Each property setter forwards its value
 * straight to the native object through a WebRtcSwigPINVOKE call, and videoCodecs is the only
 * member that can be read back. The wrapper holds a HandleRef to the native pointer and a flag
 * saying whether it must delete that object, and Dispose or the finalizer releases it. String
 * setters check after the call for an exception left pending on the native side and rethrow it in
 * managed code.
 */
namespace WebRtcCSharp {
  using System;
  using System.Runtime.InteropServices;
  public class MediaConfig : IDisposable {
    /// <summary>
    /// Wrapped with this object as owner, so the garbage collector keeps the wrapper alive while a
    /// native call through the HandleRef is in progress.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// True when this wrapper must delete the native object on Dispose, and false for wrappers
    /// built over memory it does not own.
    /// </summary>
    protected bool swigCMemOwn;
    internal MediaConfig(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }
    /// <summary>
    /// Used when another wrapper passes this config to a native call; a null config becomes a zero
    /// pointer instead of a NullReferenceException.
    /// </summary>
    internal static HandleRef getCPtr(MediaConfig obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
    ~MediaConfig() {
      Dispose(false);
    }
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// The lock on the instance keeps Dispose and the finalizer from both deleting the native
    /// object. Clearing the flag before the delete and zeroing the handle afterwards make any later
    /// call do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            WebRtcSwigPINVOKE.delete_MediaConfig(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }
    public bool audio {
      set {
        WebRtcSwigPINVOKE.MediaConfig_audio_set(swigCPtr, value);
      } 
    }

    public bool video {
      set {
        WebRtcSwigPINVOKE.MediaConfig_video_set(swigCPtr, value);
      } 
    }

    public string videoDeviceName {
      set {
        WebRtcSwigPINVOKE.MediaConfig_videoDeviceName_set(swigCPtr, value);
        // A failure raised natively while the string was set is stored as pending and is thrown
        // here as a managed exception.
        if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      } 
    }

    public string audioDeviceName {
      set {
        WebRtcSwigPINVOKE.MediaConfig_audioDeviceName_set(swigCPtr, value);
        if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      } 
    }

    public int idealWidth {
      set {
        WebRtcSwigPINVOKE.MediaConfig_idealWidth_set(swigCPtr, value);
      } 
    }

    public int idealHeight {
      set {
        WebRtcSwigPINVOKE.MediaConfig_idealHeight_set(swigCPtr, value);
      } 
    }

    public int minWidth {
      set {
        WebRtcSwigPINVOKE.MediaConfig_minWidth_set(swigCPtr, value);
      } 
    }

    public int minHeight {
      set {
        WebRtcSwigPINVOKE.MediaConfig_minHeight_set(swigCPtr, value);
      } 
    }

    public int maxWidth {
      set {
        WebRtcSwigPINVOKE.MediaConfig_maxWidth_set(swigCPtr, value);
      } 
    }

    public int maxHeight {
      set {
        WebRtcSwigPINVOKE.MediaConfig_maxHeight_set(swigCPtr, value);
      } 
    }

    public int idealFrameRate {
      set {
        WebRtcSwigPINVOKE.MediaConfig_idealFrameRate_set(swigCPtr, value);
      } 
    }

    public int maxFrameRate {
      set {
        WebRtcSwigPINVOKE.MediaConfig_maxFrameRate_set(swigCPtr, value);
      } 
    }

    public int minFrameRate {
      set {
        WebRtcSwigPINVOKE.MediaConfig_minFrameRate_set(swigCPtr, value);
      } 
    }

    public bool return_local_video {
      set {
        WebRtcSwigPINVOKE.MediaConfig_return_local_video_set(swigCPtr, value);
      } 
    }

    public bool force_ideal_width {
      set {
        WebRtcSwigPINVOKE.MediaConfig_force_ideal_width_set(swigCPtr, value);
      } 
    }

    public bool force_ideal_height {
      set {
        WebRtcSwigPINVOKE.MediaConfig_force_ideal_height_set(swigCPtr, value);
      } 
    }

    public bool audio_access {
      set {
        WebRtcSwigPINVOKE.MediaConfig_audio_access_set(swigCPtr, value);
      } 
    }

    public string audioOutputDevice {
      set {
        WebRtcSwigPINVOKE.MediaConfig_audioOutputDevice_set(swigCPtr, value);
        if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      } 
    }

    public bool parallel_processing {
      set {
        WebRtcSwigPINVOKE.MediaConfig_parallel_processing_set(swigCPtr, value);
      } 
    }

    public int videoBitrateAs {
      set {
        WebRtcSwigPINVOKE.MediaConfig_videoBitrateAs_set(swigCPtr, value);
      } 
    }

    public string profileLevel {
      set {
        WebRtcSwigPINVOKE.MediaConfig_profileLevel_set(swigCPtr, value);
        if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      } 
    }

    public int videoBitrateKbits {
      set {
        WebRtcSwigPINVOKE.MediaConfig_videoBitrateKbits_set(swigCPtr, value);
      } 
    }

    public string videoContentHint {
      set {
        WebRtcSwigPINVOKE.MediaConfig_videoContentHint_set(swigCPtr, value);
        if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
      } 
    }

    /// <summary>
    /// Each get builds a new wrapper without ownership, so disposing it never frees the list; a
    /// zero pointer yields null.
    /// </summary>
    public StringVector videoCodecs {
      get {
        IntPtr cPtr = WebRtcSwigPINVOKE.MediaConfig_videoCodecs_get(swigCPtr);
        return (cPtr == IntPtr.Zero) ? null : new StringVector(cPtr, false);
      }
    }

    public bool frame_buffer {
      set {
        WebRtcSwigPINVOKE.MediaConfig_frame_buffer_set(swigCPtr, value);
      } 
    }

    /// <summary>
    /// Allocates a new native config and takes ownership, so this wrapper deletes it on Dispose or
    /// finalization.
    /// </summary>
    public MediaConfig() : this(WebRtcSwigPINVOKE.new_MediaConfig(), true) {
    }

  }

}
