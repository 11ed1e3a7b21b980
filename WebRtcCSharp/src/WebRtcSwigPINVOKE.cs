/*
 * Declares the native library's exports as static externs, grouped by the native type each acts
 * on: factory and configs, identities, ICE servers, string lists, media and audio options, the
 * polling peer, media streams and frames, device inputs and outputs, message buffers and logging.
 * Calls on an object take its wrapper's HandleRef first, constructors and object getters return a
 * raw IntPtr for a wrapper to adopt, and delete_ entries free what a wrapper owns. The nested
 * helper registers the error callbacks once, and SWIGPendingException carries each error from the
 * callback that raises it to the wrapper that checks Pending after its call.
 */
namespace WebRtcCSharp {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Entry points of the native library. Native code reports errors through the callbacks
/// registered in SWIGExceptionHelper, which leave a pending exception for the wrapper to rethrow.
/// </summary>
class WebRtcSwigPINVOKE {
  /// <summary>
  /// Every DllImport below loads from this one library name, so renaming the native library means
  /// changing only this constant.
  /// </summary>
  public const string DllName = "WebRtcCSharp";

  /// <summary>
  /// Holds the three managed callbacks native code uses to report errors, and registers them with
  /// the library from its static constructor.
  /// </summary>
  protected class SWIGExceptionHelper {

    /// <summary>
    /// Plain error: native code passes the message as UTF-8 text, and it becomes an
    /// ApplicationException.
    /// </summary>
    public delegate void ExceptionDelegate([MarshalAs(UnmanagedType.LPUTF8Str)] string message);
    /// <summary>
    /// Argument error: a UTF-8 message plus the UTF-8 name of the offending parameter.
    /// </summary>
    public delegate void ExceptionArgumentDelegate([MarshalAs(UnmanagedType.LPUTF8Str)] string message, [MarshalAs(UnmanagedType.LPUTF8Str)] string paramName);

    /// <summary>
    /// Static fields keep each delegate reachable for the life of the process; native code holds
    /// only a function pointer to it, which would dangle if the delegate were garbage collected.
    /// </summary>
    static ExceptionDelegate applicationDelegate = new ExceptionDelegate(SetPendingApplicationException);
    static ExceptionArgumentDelegate argumentNullDelegate = new ExceptionArgumentDelegate(SetPendingArgumentNullException);
    static ExceptionArgumentDelegate argumentOutOfRangeDelegate = new ExceptionArgumentDelegate(SetPendingArgumentOutOfRangeException);

    /// <summary>
    /// Registers the plain-error callback; called once, from the static constructor below.
    /// </summary>
    [DllImport(DllName, EntryPoint="SWIGRegisterExceptionCallbacks_WebRtcCSharp")]
    public static extern void SWIGRegisterExceptionCallbacks_WebRtcCSharp(ExceptionDelegate applicationDelegate);

    /// <summary>
    /// Takes the null-argument callback first and the out-of-range one second, the order the static
    /// constructor passes them in.
    /// </summary>
    [DllImport(DllName, EntryPoint="SWIGRegisterExceptionArgumentCallbacks_WebRtcCSharp")]
    public static extern void SWIGRegisterExceptionArgumentCallbacks_WebRtcCSharp(ExceptionArgumentDelegate argumentNullDelegate, ExceptionArgumentDelegate argumentOutOfRangeDelegate);

    /// <summary>
    /// Marks a static method that native code calls back into, which ahead-of-time compiled
    /// runtimes such as IL2CPP need in order to produce a native entry for it.
    /// </summary>
    [MonoPInvokeCallback(typeof(ExceptionDelegate))]
    static void SetPendingApplicationException(string message) {
      // Any exception already pending on this thread is taken out first and nested as the inner
      // exception, so Set finds the slot empty and does not throw; with nothing pending, the inner
      // exception is null.
      SWIGPendingException.Set(new ApplicationException(message, SWIGPendingException.Retrieve()));
    }

    [MonoPInvokeCallback(typeof(ExceptionArgumentDelegate))]
    static void SetPendingArgumentNullException(string message, string paramName) {
      // This ArgumentNullException constructor has no inner-exception slot, so an earlier pending
      // exception survives only as text: message "bad" with an earlier "boom" gives "bad Inner
      // Exception: boom".
      Exception e = SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      // The two-string constructor takes paramName first and message second, the reverse of the
      // callback's own parameter order.
      SWIGPendingException.Set(new ArgumentNullException(paramName, message));
    }

    [MonoPInvokeCallback(typeof(ExceptionArgumentDelegate))]
    static void SetPendingArgumentOutOfRangeException(string message, string paramName) {
      // Same scheme as the null-argument callback: take out and clear any earlier exception, fold
      // its message into the text, then park the new one.
      Exception e = SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      SWIGPendingException.Set(new ArgumentOutOfRangeException(paramName, message));
    }

    /// <summary>
    /// Runs once, the first time the helper type is touched; both registration calls happen here,
    /// so all three callbacks are in place together.
    /// </summary>
    static SWIGExceptionHelper() {
      SWIGRegisterExceptionCallbacks_WebRtcCSharp(applicationDelegate);
      SWIGRegisterExceptionArgumentCallbacks_WebRtcCSharp(argumentNullDelegate, argumentOutOfRangeDelegate);
    }
  }

  /// <summary>
  /// SWIGExceptionHelper has only static members; creating this instance is what runs its static
  /// constructor and so registers the callbacks.
  /// </summary>
  protected static SWIGExceptionHelper swigExceptionHelper = new SWIGExceptionHelper();

  /// <summary>
  /// The explicit static constructor makes the callbacks register before the first native call.
  /// </summary>
  static WebRtcSwigPINVOKE() {
  }

  /// <summary>
  /// One pending exception per thread: native code sets it through the callbacks above during a
  /// call, and the wrapper rethrows it when the call returns.
  /// </summary>
  public class SWIGPendingException {
    /// <summary>
    /// ThreadStatic gives each thread its own slot, so an error raised during one thread's native
    /// call is rethrown on that thread only; the null initializer runs on one thread, but other
    /// threads' slots start null by default anyway.
    /// </summary>
    [ThreadStatic]
    private static Exception pendingException = null;
    /// <summary>
    /// Shared across threads: the number of slots currently holding an exception, which lets
    /// Pending answer false without reading the thread slot while it is zero.
    /// </summary>
    private static int numExceptionsPending = 0;
    /// <summary>
    /// Guards the count's increments and decrements, which can come from several threads at once.
    /// </summary>
    private static object exceptionsLock = new object();

    /// <summary>
    /// Example: thread A has an exception parked, so the count is 1; on thread B the count test
    /// passes but B's own slot is null, so Pending is false there.
    /// </summary>
    public static bool Pending {
      get {
        bool pending = false;
        if (numExceptionsPending > 0)
          if (pendingException != null)
            pending = true;
        return pending;
      }
    }

    /// <summary>
    /// Parks e for the current thread and raises the count. A second Set before the first is
    /// retrieved is refused with an ApplicationException that names the missed one and carries e as
    /// its inner exception, rather than overwriting it.
    /// </summary>
    public static void Set(Exception e) {
      if (pendingException != null)
        throw new ApplicationException("FATAL: An earlier pending exception from unmanaged code was missed and thus not thrown (" + pendingException.ToString() + ")", e);
      pendingException = e;
      lock(exceptionsLock) {
        numExceptionsPending++;
      }
    }

    /// <summary>
    /// Returns and clears this thread's exception, lowering the count by one; with nothing pending
    /// it returns null and leaves the count alone. Wrappers throw what it returns, and the
    /// callbacks use it to chain an earlier error.
    /// </summary>
    public static Exception Retrieve() {
      Exception e = null;
      // Like Pending, checks the shared count first and skips the thread slot entirely while no
      // thread has anything parked.
      if (numExceptionsPending > 0) {
        if (pendingException != null) {
          e = pendingException;
          pendingException = null;
          lock(exceptionsLock) {
            numExceptionsPending--;
          }
        }
      }
      return e;
    }
  }

  /// <summary>
  /// Native constructor of the factory; the raw pointer it returns is for a managed wrapper to
  /// adopt, which StringVector shows taking a pointer together with an ownership flag.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_Create")]
  public static extern IntPtr PeerFactory_Create();

  /// <summary>
  /// Each delete_ entry frees a native object by handle; StringVector and VideoInput call theirs
  /// only while they own the object, clearing the flag first and zeroing the handle after.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_PeerFactory")]
  public static extern void delete_PeerFactory(HandleRef jarg1);

  /// <summary>
  /// The __SWIG_0 suffix separates overloads of one native method. Without MarshalAs, a bool
  /// crosses as a 4-byte Win32 BOOL in both directions, so the native side must use that width.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_Initialize__SWIG_0")]
  public static extern bool PeerFactory_Initialize__SWIG_0(HandleRef jarg1, HandleRef jarg2);

  /// <summary>
  /// HandleRef arguments keep their wrappers alive until the call returns, so a finalizer cannot
  /// free a native object that this call is still using.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_CreatePollingPeer")]
  public static extern IntPtr PeerFactory_CreatePollingPeer(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, bool jarg4);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_CreatePollingMediaStream")]
  public static extern IntPtr PeerFactory_CreatePollingMediaStream(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3);

  /// <summary>
  /// Returns a raw pointer to a native string list, which StringVector wraps and, when owning it,
  /// frees through delete_StringVector below.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_GetVideoDevices")]
  public static extern IntPtr PeerFactory_GetVideoDevices(HandleRef jarg1);

  /// <summary>
  /// Returns a pointer to the factory's video input, which VideoInput wraps to reach AddDevice,
  /// RemoveDevice and UpdateFrame further down.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_GetVideoInput")]
  public static extern IntPtr PeerFactory_GetVideoInput(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_GetAudioInput")]
  public static extern IntPtr PeerFactory_GetAudioInput(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_GetAudioOutput")]
  public static extern IntPtr PeerFactory_GetAudioOutput(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerFactory_GetAudioManager")]
  public static extern IntPtr PeerFactory_GetAudioManager(HandleRef jarg1);

  /// <summary>
  /// Each new_ entry is an argument-free native constructor returning a raw pointer, and each is
  /// followed directly by its delete_.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_new_PeerFactoryConfig")]
  public static extern IntPtr new_PeerFactoryConfig();

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_PeerFactoryConfig")]
  public static extern void delete_PeerFactoryConfig(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_new_PeerConfig")]
  public static extern IntPtr new_PeerConfig();

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_PeerConfig")]
  public static extern void delete_PeerConfig(HandleRef jarg1);

  /// <summary>
  /// The server list field has a getter only; it returns a pointer to the list, and entries go in
  /// through IceServers_Add on that list.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerConfig_servers_get")]
  public static extern IntPtr PeerConfig_servers_get(HandleRef jarg1);

  /// <summary>
  /// Object-valued fields are set by passing the value's handle, not its individual fields.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerConfig_identity_set")]
  public static extern void PeerConfig_identity_set(HandleRef jarg1, HandleRef jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_new_PeerIdentity__SWIG_0")]
  public static extern IntPtr new_PeerIdentity__SWIG_0();

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_PeerIdentity")]
  public static extern void delete_PeerIdentity(HandleRef jarg1);

  /// <summary>
  /// Int fields cross as 32-bit values, each with a matching _set and _get pair.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerIdentity_groupId_set")]
  public static extern void PeerIdentity_groupId_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerIdentity_groupId_get")]
  public static extern int PeerIdentity_groupId_get(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerIdentity_peerId_set")]
  public static extern void PeerIdentity_peerId_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerIdentity_peerId_get")]
  public static extern int PeerIdentity_peerId_get(HandleRef jarg1);

  /// <summary>
  /// The identity list has delete, size and getitem but no Add here, so through these entries
  /// managed code only reads it.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_PeerIdentityVector")]
  public static extern void delete_PeerIdentityVector(HandleRef jarg1);

  /// <summary>
  /// Lists report their size as uint and take element indices as signed int, as StringVector's
  /// Count and indexer show.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerIdentityVector_size")]
  public static extern uint PeerIdentityVector_size(HandleRef jarg1);

  /// <summary>
  /// Returns a pointer to the element at jarg2 inside the list, for a wrapper to read.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PeerIdentityVector_getitem")]
  public static extern IntPtr PeerIdentityVector_getitem(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_new_IceServer")]
  public static extern IntPtr new_IceServer();

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_IceServer")]
  public static extern void delete_IceServer(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServer_urls_get")]
  public static extern IntPtr IceServer_urls_get(HandleRef jarg1);

  /// <summary>
  /// LPUTF8Str converts a managed string to UTF-8 for the duration of the call; a null string
  /// arrives as a null pointer.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServer_username_set")]
  public static extern void IceServer_username_set(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  /// <summary>
  /// For a returned LPUTF8Str the marshaller copies the UTF-8 text into a new managed string and
  /// then frees the native buffer it got.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServer_username_get")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string IceServer_username_get(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServer_password_set")]
  public static extern void IceServer_password_set(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServer_password_get")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string IceServer_password_get(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_IceServers")]
  public static extern void delete_IceServers(HandleRef jarg1);

  /// <summary>
  /// Appends a server by handle; unlike StringVector_Add, the element is another native object
  /// rather than text.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServers_Add")]
  public static extern void IceServers_Add(HandleRef jarg1, HandleRef jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServers_size")]
  public static extern uint IceServers_size(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IceServers_getitem")]
  public static extern IntPtr IceServers_getitem(HandleRef jarg1, int jarg2);

  /// <summary>
  /// StringVector.Dispose calls this while its wrapper owns the list, after clearing the ownership
  /// flag.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_StringVector")]
  public static extern void delete_StringVector(HandleRef jarg1);

  /// <summary>
  /// Backs StringVector.Add, which checks Pending right after the call.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_StringVector_Add")]
  public static extern void StringVector_Add(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_StringVector_size")]
  public static extern uint StringVector_size(HandleRef jarg1);

  /// <summary>
  /// Backs StringVector's indexer; each read yields a new managed string copied from the native
  /// text.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_StringVector_getitem")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string StringVector_getitem(HandleRef jarg1, int jarg2);

  /// <summary>
  /// MediaConfig is built by setting fields one by one; apart from the codec list, no field here
  /// has a getter.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_new_MediaConfig")]
  public static extern IntPtr new_MediaConfig();

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_MediaConfig")]
  public static extern void delete_MediaConfig(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_audio_set")]
  public static extern void MediaConfig_audio_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_video_set")]
  public static extern void MediaConfig_video_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_videoDeviceName_set")]
  public static extern void MediaConfig_videoDeviceName_set(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_audioDeviceName_set")]
  public static extern void MediaConfig_audioDeviceName_set(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  /// <summary>
  /// Ideal, minimum and maximum width, height and frame rate are separate int setters, each limit
  /// set by its own call.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_idealWidth_set")]
  public static extern void MediaConfig_idealWidth_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_idealHeight_set")]
  public static extern void MediaConfig_idealHeight_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_minWidth_set")]
  public static extern void MediaConfig_minWidth_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_minHeight_set")]
  public static extern void MediaConfig_minHeight_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_maxWidth_set")]
  public static extern void MediaConfig_maxWidth_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_maxHeight_set")]
  public static extern void MediaConfig_maxHeight_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_idealFrameRate_set")]
  public static extern void MediaConfig_idealFrameRate_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_maxFrameRate_set")]
  public static extern void MediaConfig_maxFrameRate_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_minFrameRate_set")]
  public static extern void MediaConfig_minFrameRate_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_return_local_video_set")]
  public static extern void MediaConfig_return_local_video_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_force_ideal_width_set")]
  public static extern void MediaConfig_force_ideal_width_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_force_ideal_height_set")]
  public static extern void MediaConfig_force_ideal_height_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_audio_access_set")]
  public static extern void MediaConfig_audio_access_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_audioOutputDevice_set")]
  public static extern void MediaConfig_audioOutputDevice_set(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_parallel_processing_set")]
  public static extern void MediaConfig_parallel_processing_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_videoBitrateAs_set")]
  public static extern void MediaConfig_videoBitrateAs_set(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_profileLevel_set")]
  public static extern void MediaConfig_profileLevel_set(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_videoBitrateKbits_set")]
  public static extern void MediaConfig_videoBitrateKbits_set(HandleRef jarg1, int jarg2);

  /// <summary>
  /// The content hint crosses as text; VideoContentHintOption lists the three values, motion,
  /// detail and text.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_videoContentHint_set")]
  public static extern void MediaConfig_videoContentHint_set(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  /// <summary>
  /// Returns a pointer to the codec list inside the config, the only MediaConfig field with a
  /// getter.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_videoCodecs_get")]
  public static extern IntPtr MediaConfig_videoCodecs_get(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MediaConfig_frame_buffer_set")]
  public static extern void MediaConfig_frame_buffer_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_new_AudioOptions")]
  public static extern IntPtr new_AudioOptions();

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_AudioOptions")]
  public static extern void delete_AudioOptions(HandleRef jarg1);

  /// <summary>
  /// Each audio option has two setters: the one ending _set_set writes a field whose own name ends
  /// in _set, while the plain _set writes the option itself.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOptions_echo_cancellation_set_set")]
  public static extern void AudioOptions_echo_cancellation_set_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOptions_echo_cancellation_set")]
  public static extern void AudioOptions_echo_cancellation_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOptions_noise_suppression_set_set")]
  public static extern void AudioOptions_noise_suppression_set_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOptions_noise_suppression_set")]
  public static extern void AudioOptions_noise_suppression_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOptions_auto_gain_control_set_set")]
  public static extern void AudioOptions_auto_gain_control_set_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOptions_auto_gain_control_set")]
  public static extern void AudioOptions_auto_gain_control_set(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_PollingPeer")]
  public static extern void delete_PollingPeer(HandleRef jarg1);

  /// <summary>
  /// CreateOffer, Update, Cleanup, Close and RestartIce return void, so what they produce is read
  /// back through the Has, Dequeue and Get entries below.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_CreateOffer")]
  public static extern void PollingPeer_CreateOffer(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_Update")]
  public static extern void PollingPeer_Update(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_Cleanup")]
  public static extern void PollingPeer_Cleanup(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_Close")]
  public static extern void PollingPeer_Close(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_RestartIce")]
  public static extern void PollingPeer_RestartIce(HandleRef jarg1);

  /// <summary>
  /// Connection state crosses as a plain int.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_GetConnectionState")]
  public static extern int PollingPeer_GetConnectionState(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_HasSignalingMessage")]
  public static extern bool PollingPeer_HasSignalingMessage(HandleRef jarg1);

  /// <summary>
  /// Pairs with HasSignalingMessage above; the message comes back as UTF-8 text, copied into a
  /// managed string and freed by the marshaller.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_DequeueSignalingMessage")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string PollingPeer_DequeueSignalingMessage(HandleRef jarg1);

  /// <summary>
  /// The opposite direction to the dequeue: managed code hands text into the peer as UTF-8.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_AddSignalingMessage")]
  public static extern void PollingPeer_AddSignalingMessage(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  /// <summary>
  /// Takes the channel label as UTF-8 text and one bool flag.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_CreateDataChannel")]
  public static extern void PollingPeer_CreateDataChannel(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2, bool jarg3);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_CountOpenedDataChannels")]
  public static extern int PollingPeer_CountOpenedDataChannels(HandleRef jarg1);

  /// <summary>
  /// ref int lets native code write an int back into the caller's variable; jarg3 is a handle to an
  /// object the call works on, and the bool reports the outcome.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_DequeueDataChannelMessage")]
  public static extern bool PollingPeer_DequeueDataChannelMessage(HandleRef jarg1, ref int jarg2, HandleRef jarg3);

  /// <summary>
  /// Looks up a label by an int; the text is copied into a managed string.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_GetDataChannelLabel")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string PollingPeer_GetDataChannelLabel(HandleRef jarg1, int jarg2);

  /// <summary>
  /// A byte[] of a blittable type is pinned for the call rather than copied, so native code reads
  /// the caller's array in place; the two uint values follow it.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_Send")]
  public static extern bool PollingPeer_Send(HandleRef jarg1, int jarg2, byte[] jarg3, uint jarg4, uint jarg5);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_DequeueNegotiationNeeded")]
  public static extern bool PollingPeer_DequeueNegotiationNeeded(HandleRef jarg1);

  /// <summary>
  /// Returns a raw pointer to the remote stream, while ReplaceLocalStream below takes a stream by
  /// handle.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_GetRemoteStream")]
  public static extern IntPtr PollingPeer_GetRemoteStream(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_ReplaceLocalStream")]
  public static extern void PollingPeer_ReplaceLocalStream(HandleRef jarg1, HandleRef jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_PollingPeer_DequeueStats")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string PollingPeer_DequeueStats(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_IPollingMediaStream")]
  public static extern void delete_IPollingMediaStream(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_HasVideoTrack")]
  public static extern bool IPollingMediaStream_HasVideoTrack(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_HasAudioTrack")]
  public static extern bool IPollingMediaStream_HasAudioTrack(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_IsMute")]
  public static extern bool IPollingMediaStream_IsMute(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_SetMute")]
  public static extern void IPollingMediaStream_SetMute(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_SetVolume")]
  public static extern void IPollingMediaStream_SetVolume(HandleRef jarg1, double jarg2);

  /// <summary>
  /// HasFrame, GetFrame and FreeCurrentImage are separate calls: GetFrame hands out a raw pointer,
  /// and releasing the current image is a call of its own.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_HasFrame")]
  public static extern bool IPollingMediaStream_HasFrame(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_GetFrame")]
  public static extern IntPtr IPollingMediaStream_GetFrame(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_FreeCurrentImage")]
  public static extern void IPollingMediaStream_FreeCurrentImage(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_GetWidth")]
  public static extern int IPollingMediaStream_GetWidth(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_GetHeight")]
  public static extern int IPollingMediaStream_GetHeight(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_GetRotation")]
  public static extern int IPollingMediaStream_GetRotation(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_DequeueAudioFrames")]
  public static extern IntPtr IPollingMediaStream_DequeueAudioFrames(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_CalculateByteSize")]
  public static extern uint IPollingMediaStream_CalculateByteSize(HandleRef jarg1, int jarg2);

  /// <summary>
  /// Writes into memory the caller passes as an IntPtr with a uint capacity; the marshaller neither
  /// pins nor copies it, so the buffer must stay valid and fixed for the call. CalculateByteSize
  /// above returns a uint size for the same kind of int argument.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_IPollingMediaStream_GetImageData")]
  public static extern uint IPollingMediaStream_GetImageData(HandleRef jarg1, int jarg2, IntPtr jarg3, uint jarg4);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_LazyFrame")]
  public static extern void delete_LazyFrame(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_LazyFrame_GetWidth")]
  public static extern int LazyFrame_GetWidth(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_LazyFrame_GetHeight")]
  public static extern int LazyFrame_GetHeight(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_LazyFrame_GetRotation")]
  public static extern int LazyFrame_GetRotation(HandleRef jarg1);

  /// <summary>
  /// I420 stores three planes, Y, U and V, which fits the three pointer-and-int pairs here; each
  /// pointer is raw caller memory, as with GetImageData.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_LazyFrame_ToBufferI420p")]
  public static extern void LazyFrame_ToBufferI420p(HandleRef jarg1, IntPtr jarg2, int jarg3, IntPtr jarg4, int jarg5, IntPtr jarg6, int jarg7);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_AudioFrames")]
  public static extern void delete_AudioFrames(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioFrames_GetNumberOfChannels")]
  public static extern uint AudioFrames_GetNumberOfChannels(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioFrames_GetNumberOfFrames")]
  public static extern uint AudioFrames_GetNumberOfFrames(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioFrames_GetSampleRate")]
  public static extern int AudioFrames_GetSampleRate(HandleRef jarg1);

  /// <summary>
  /// The uint length reported here can size the short[] that GetData fills.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioFrames_GetArrayLength")]
  public static extern uint AudioFrames_GetArrayLength(HandleRef jarg1);

  /// <summary>
  /// [In, Out] on the short[] lets native writes reach the caller's array; jarg3 passes a uint
  /// count alongside it.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioFrames_GetData")]
  public static extern bool AudioFrames_GetData(HandleRef jarg1, [In, Out] short[] jarg2, uint jarg3);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_VideoInput")]
  public static extern void delete_VideoInput(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_VideoInput_AddDevice")]
  public static extern void VideoInput_AddDevice(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2, int jarg3, int jarg4, int jarg5);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_VideoInput_RemoveDevice")]
  public static extern void VideoInput_RemoveDevice(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  /// <summary>
  /// Backs VideoInput.UpdateFrame; the byte[] is pinned for the call, so the frame data is read in
  /// place.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_VideoInput_UpdateFrame")]
  public static extern bool VideoInput_UpdateFrame(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2, byte[] jarg3, int jarg4, int jarg5, int jarg6, int jarg7, bool jarg8);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_AudioInput")]
  public static extern void delete_AudioInput(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioInput_AddDevice")]
  public static extern void AudioInput_AddDevice(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioInput_RemoveDevice")]
  public static extern void AudioInput_RemoveDevice(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  /// <summary>
  /// Returns an int, unlike VideoInput_UpdateFrame's bool; the short[] is passed in, with no [In,
  /// Out].
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioInput_UpdateFrame")]
  public static extern int AudioInput_UpdateFrame(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2, int jarg3, int jarg4, short[] jarg5, int jarg6);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_AudioOutput")]
  public static extern void delete_AudioOutput(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOutput_AddDevice")]
  public static extern int AudioOutput_AddDevice(HandleRef jarg1, [MarshalAs(UnmanagedType.LPUTF8Str)] string jarg2);

  /// <summary>
  /// Five ints precede an [In, Out] short[] that native code can fill, followed by one more int;
  /// the int result is returned as is.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOutput_DequeueAudioSamples")]
  public static extern int AudioOutput_DequeueAudioSamples(HandleRef jarg1, int jarg2, int jarg3, int jarg4, int jarg5, int jarg6, [In, Out] short[] jarg7, int jarg8);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOutput_GetTrackIdentity")]
  public static extern IntPtr AudioOutput_GetTrackIdentity(HandleRef jarg1, int jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioOutput_Update")]
  public static extern void AudioOutput_Update(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_AudioManager")]
  public static extern void delete_AudioManager(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioManager_SetAllowRecording")]
  public static extern void AudioManager_SetAllowRecording(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioManager_SetAllowAEC")]
  public static extern void AudioManager_SetAllowAEC(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioManager_SetAllowNS")]
  public static extern void AudioManager_SetAllowNS(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_AudioManager_SetAllowAGC")]
  public static extern void AudioManager_SetAllowAGC(HandleRef jarg1, bool jarg2);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_Alloc")]
  public static extern IntPtr WebRtcWrap_Alloc(uint jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_delete_MessageBuffer")]
  public static extern void delete_MessageBuffer(HandleRef jarg1);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_MessageBuffer_size")]
  public static extern uint MessageBuffer_size(HandleRef jarg1);

  /// <summary>
  /// Fills a managed byte array, marked [In, Out] so native writes reach it, with a uint count;
  /// MessageBuffer_size just above also returns a uint.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_Copy__SWIG_0")]
  public static extern void WebRtcWrap_Copy__SWIG_0(HandleRef jarg1, [In, Out] byte[] jarg2, uint jarg3);

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_GetWebRtcVersion")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string WebRtcWrap_GetWebRtcVersion();

  /// <summary>
  /// Version text is copied into a managed string and its native buffer freed by the marshaller.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_GetVersion")]
  [return: MarshalAs(UnmanagedType.LPUTF8Str)]
  public static extern string WebRtcWrap_GetVersion();

  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_IsDebugBuild")]
  public static extern bool WebRtcWrap_IsDebugBuild();

  /// <summary>
  /// LogCallback is a delegate handed to native code; as with the exception delegates, the caller
  /// must keep it referenced while native code may call it, or the function pointer dangles.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_SetLogCallback")]
  public static extern void WebRtcWrap_SetLogCallback(LogCallback jarg1, int jarg2);

  /// <summary>
  /// Takes no arguments; it is the counterpart of SetLogCallback.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_ResetLogCallback")]
  public static extern void WebRtcWrap_ResetLogCallback();

  /// <summary>
  /// The level crosses as a plain int.
  /// </summary>
  [DllImport(DllName, EntryPoint="CSharp_WebRtcCSharp_WebRtcWrap_SetDebugLogLevel")]
  public static extern void WebRtcWrap_SetDebugLogLevel(int jarg1);
}

}
