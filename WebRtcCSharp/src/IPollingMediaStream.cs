/*
 * Polls a native media stream. It reports whether video and audio tracks exist, sets mute and
 * volume, and for video checks HasFrame, reads width, height and rotation, and either copies the
 * image into a caller buffer in a chosen ImageFormat or hands the frame out as a LazyFrame. Audio
 * is pulled block by block with DequeueAudioFrames. The LazyFrame and AudioFrames objects it
 * returns own their native memory, so the caller must dispose them. getCPtr lets other wrappers
 * pass this stream, with null mapped to a zero handle.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class IPollingMediaStream : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal IPollingMediaStream(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IPollingMediaStream obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IPollingMediaStream() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwnBase) {
          swigCMemOwnBase = false;
          WebRtcSwigPINVOKE.delete_IPollingMediaStream(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual bool HasVideoTrack() {
    bool ret = WebRtcSwigPINVOKE.IPollingMediaStream_HasVideoTrack(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool HasAudioTrack() {
    bool ret = WebRtcSwigPINVOKE.IPollingMediaStream_HasAudioTrack(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool IsMute() {
    bool ret = WebRtcSwigPINVOKE.IPollingMediaStream_IsMute(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void SetMute(bool value) {
    WebRtcSwigPINVOKE.IPollingMediaStream_SetMute(swigCPtr, value);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void SetVolume(double volume) {
    WebRtcSwigPINVOKE.IPollingMediaStream_SetVolume(swigCPtr, volume);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool HasFrame() {
    bool ret = WebRtcSwigPINVOKE.IPollingMediaStream_HasFrame(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A zero native pointer yields null, so callers check for null. Otherwise the LazyFrame owns the
  /// native frame and the caller disposes it.
  /// </summary>
  public virtual LazyFrame GetFrame() {
    IntPtr cPtr = WebRtcSwigPINVOKE.IPollingMediaStream_GetFrame(swigCPtr);
    LazyFrame ret = (cPtr == IntPtr.Zero) ? null : new LazyFrame(cPtr, true);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void FreeCurrentImage() {
    WebRtcSwigPINVOKE.IPollingMediaStream_FreeCurrentImage(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual int GetWidth() {
    int ret = WebRtcSwigPINVOKE.IPollingMediaStream_GetWidth(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int GetHeight() {
    int ret = WebRtcSwigPINVOKE.IPollingMediaStream_GetHeight(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int GetRotation() {
    int ret = WebRtcSwigPINVOKE.IPollingMediaStream_GetRotation(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns null when the native side hands back a zero pointer. A non-null AudioFrames owns its
  /// memory, so the caller disposes each dequeued block.
  /// </summary>
  public virtual AudioFrames DequeueAudioFrames() {
    IntPtr cPtr = WebRtcSwigPINVOKE.IPollingMediaStream_DequeueAudioFrames(swigCPtr);
    AudioFrames ret = (cPtr == IntPtr.Zero) ? null : new AudioFrames(cPtr, true);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The enum is passed as its int value. The byte count returned is for that format and can be
  /// used to size the buffer given to GetImageData with the same format.
  /// </summary>
  public virtual uint CalculateByteSize(ImageFormat type) {
    uint ret = WebRtcSwigPINVOKE.IPollingMediaStream_CalculateByteSize(swigCPtr, (int)type);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// fixed pins ptrToBuffer for the duration of the native call, so the garbage collector cannot
  /// move the array while native code writes to it. A null or empty array yields a null pointer.
  /// bufferByteLength is passed as given, and the uint returned is the native result.
  /// </summary>
  public unsafe uint GetImageData(ImageFormat type, byte[] ptrToBuffer, uint bufferByteLength) {
    fixed ( byte* ptrToBuffer_ = ptrToBuffer ) {
    uint ret = WebRtcSwigPINVOKE.IPollingMediaStream_GetImageData(swigCPtr, (int)type, (IntPtr)ptrToBuffer_, bufferByteLength);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
  }

}

}
