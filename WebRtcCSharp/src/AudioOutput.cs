/*
 * Drives a native audio output. AddDevice registers a named device and returns an int, and
 * DequeueAudioSamples fills a caller's short array for an id, group and peer at a requested sample
 * rate and channel count. GetTrackIdentity returns the identities for a track id, and Update is a
 * bare call into native code. Each call rethrows a pending native exception.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

public class AudioOutput : IDisposable {
  private HandleRef swigCPtr;
  private bool swigCMemOwnBase;

  internal AudioOutput(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwnBase = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  ~AudioOutput() {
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
          WebRtcSwigPINVOKE.delete_AudioOutput(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual int AddDevice(string name) {
    int ret = WebRtcSwigPINVOKE.AudioOutput_AddDevice(swigCPtr, name);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// array_len is passed as given rather than read from array_ptr.Length, and the int returned is
  /// the native result.
  /// </summary>
  public virtual int DequeueAudioSamples(int id, int groupId, int peerId, int sample_rate, int channels, short[] array_ptr, int array_len) {
    int ret = WebRtcSwigPINVOKE.AudioOutput_DequeueAudioSamples(swigCPtr, id, groupId, peerId, sample_rate, channels, array_ptr, array_len);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual PeerIdentityVector GetTrackIdentity(int id) {
    // The returned PeerIdentityVector owns its native vector, so disposing it frees that memory.
    PeerIdentityVector ret = new PeerIdentityVector(WebRtcSwigPINVOKE.AudioOutput_GetTrackIdentity(swigCPtr, id), true);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual void Update() {
    WebRtcSwigPINVOKE.AudioOutput_Update(swigCPtr);
    if (WebRtcSwigPINVOKE.SWIGPendingException.Pending) throw WebRtcSwigPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
