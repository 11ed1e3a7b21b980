// Stand-in for the native WebRTC library that the WebRtcCSharp binding loads (libWebRtcCSharp).
// It has no network, codec or device I/O of its own: everything lives in memory. Two peers pair
// through signalling strings (CreateOffer queues an offer, the peer given it answers, both become
// Connected), and after that all a peer sends - data-channel messages, frames of its local video
// device, samples of its local audio device - leaves it as further signalling messages that the
// other peer takes in through AddSignalingMessage. Pixel formats follow libyuv's naming, by 32-bit
// word: kARGB is B,G,R,A in memory, kBGRA is A,R,G,B, kABGR is R,G,B,A, kRGB24 is B,G,R; kI420 is
// BT.601 studio range. Errors reach C# through the SWIG callbacks that WebRtcSwigPINVOKE registers.
#include <algorithm>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <deque>
#include <map>
#include <memory>
#include <set>
#include <sstream>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

typedef void (*ExceptionCallback)(const char* message);
typedef void (*ExceptionArgumentCallback)(const char* message, const char* paramName);
typedef void (*LogCallback)(const char* message);

enum Severity { LS_VERBOSE, LS_INFO, LS_WARNING, LS_ERROR, LS_NONE };
enum State { Invalid, Initialized, Connecting, Connected, Disconnecting, Disconnected, Destroying, Destroyed };
enum Format { kUnknown, kI420, kRGB24, kARGB, kBGRA, kABGR };

static ExceptionCallback g_application;
static ExceptionArgumentCallback g_argumentNull, g_argumentOutOfRange;
static LogCallback g_log;
static int g_logSeverity = LS_INFO;
static bool g_allowRecording = true, g_aec = true, g_ns = true, g_agc = true;

static void Log(int severity, const std::string& msg) {
  if (g_log && severity >= g_logSeverity && severity < LS_NONE) g_log(("[WebRtcNative] " + msg).c_str());
}
static void ArgumentNull(const char* param) {
  if (g_argumentNull) g_argumentNull((std::string(param) + " is null").c_str(), param);
}
static void OutOfRange(const char* param) {
  if (g_argumentOutOfRange) g_argumentOutOfRange("index out of range", param);
}
static char* Dup(const std::string& s) {
  char* p = (char*)malloc(s.size() + 1);
  memcpy(p, s.c_str(), s.size() + 1);
  return p;
}
static std::string Str(const char* s) { return s ? s : ""; }

static const char* B64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
static std::string Encode(const uint8_t* p, size_t n) {
  std::string out;
  out.reserve((n + 2) / 3 * 4);
  for (size_t i = 0; i < n; i += 3) {
    uint32_t v = p[i] << 16 | (i + 1 < n ? p[i + 1] << 8 : 0) | (i + 2 < n ? p[i + 2] : 0);
    out += B64[v >> 18 & 63];
    out += B64[v >> 12 & 63];
    out += i + 1 < n ? B64[v >> 6 & 63] : '=';
    out += i + 2 < n ? B64[v & 63] : '=';
  }
  return out;
}
static std::vector<uint8_t> Decode(const std::string& s) {
  std::vector<uint8_t> out;
  uint32_t v = 0;
  int bits = 0;
  for (char c : s) {
    const char* f = strchr(B64, c);
    if (c == '=' || !c || !f) continue;
    v = v << 6 | (uint32_t)(f - B64);
    bits += 6;
    if (bits >= 8) {
      bits -= 8;
      out.push_back((uint8_t)(v >> bits));
    }
  }
  return out;
}

struct StringVector { std::vector<std::string> v; };
struct IceServer { StringVector urls; std::string username, password; };
struct IceServers { std::deque<IceServer> v; };
struct PeerIdentity { int groupId = 0, peerId = 0; };
struct PeerIdentityVector { std::vector<PeerIdentity> v; };
struct PeerConfig { IceServers servers; PeerIdentity identity; };
struct PeerFactoryConfig {};
struct MediaConfig {
  bool audio = false, video = false, return_local_video = false, force_ideal_width = false,
       force_ideal_height = false, audio_access = false, parallel_processing = false, frame_buffer = false;
  std::string videoDeviceName, audioDeviceName, audioOutputDevice, profileLevel, videoContentHint;
  int idealWidth = -1, idealHeight = -1, minWidth = -1, minHeight = -1, maxWidth = -1, maxHeight = -1,
      idealFrameRate = -1, maxFrameRate = -1, minFrameRate = -1, videoBitrateAs = 0, videoBitrateKbits = 0;
  StringVector videoCodecs;
};
struct AudioOptions { bool ec = false, ecSet = false, ns = false, nsSet = false, agc = false, agcSet = false; };
struct MessageBuffer { std::vector<uint8_t> data; };

struct Frame { int width = 0, height = 0, rotation = 0; std::vector<uint8_t> rgba; };
struct AudioChunk { int rate = 0, channels = 0; std::vector<int16_t> samples; };
struct LazyFrame { Frame frame; };
struct AudioFrames { AudioChunk chunk; };

struct VideoDevice { int width, height, fps; Frame frame; uint64_t seq = 0; };
struct OutputDevice { std::string name; std::map<std::pair<int, int>, std::deque<AudioChunk>> queues; };
static std::map<std::string, VideoDevice> g_videoDevices;
static std::set<std::string> g_audioDevices;
static uint64_t g_frameSeq = 0;
static std::vector<OutputDevice> g_outputs;
static const size_t MaxQueuedChunks = 500;

struct StreamState {
  bool video = false, audio = false, mute = false, hasFrame = false;
  double volume = 1.0;
  Frame frame;
  std::deque<AudioChunk> audioQueue;
  MediaConfig config;
};
struct MediaStream { std::shared_ptr<StreamState> s; };

struct PeerFactory {};
struct VideoInput {};
struct AudioInput {};
struct AudioOutput {};
struct AudioManager {};

struct Channel { std::string label; bool reliable; };
struct Stats { uint64_t messagesSent = 0, bytesSent = 0, messagesReceived = 0, bytesReceived = 0,
                        framesSent = 0, framesReceived = 0, audioSent = 0, audioReceived = 0; };

struct Peer {
  PeerConfig config;
  std::shared_ptr<StreamState> local = std::make_shared<StreamState>();
  std::shared_ptr<StreamState> remote = std::make_shared<StreamState>();
  bool renegotiation = false, negotiationNeeded = false;
  int state = Initialized;
  std::deque<std::string> outgoing;
  std::vector<Channel> channels;
  std::deque<std::pair<int, std::vector<uint8_t>>> inbox;
  std::deque<AudioChunk> toOutput;
  uint64_t lastVideoSeq = 0;
  Stats stats;
};
static std::set<Peer*> g_peers;

static void Push(std::deque<AudioChunk>& q, AudioChunk c) {
  q.push_back(std::move(c));
  if (q.size() > MaxQueuedChunks) q.pop_front();
}

// ---- pixel conversion ----
static uint32_t ByteSize(const Frame& f, int format) {
  uint32_t w = f.width, h = f.height;
  switch (format) {
    case kI420: return w * h + 2 * ((w + 1) / 2) * ((h + 1) / 2);
    case kRGB24: return w * h * 3;
    case kARGB: case kBGRA: case kABGR: return w * h * 4;
    default: return 0;
  }
}
static uint8_t Clamp(int v) { return (uint8_t)std::min(255, std::max(0, v)); }
static void ToI420(const Frame& f, uint8_t* y, int sy, uint8_t* u, int su, uint8_t* v, int sv) {
  const uint8_t* p = f.rgba.data();
  for (int r = 0; r < f.height; r++) {
    for (int c = 0; c < f.width; c++) {
      const uint8_t* px = p + (r * f.width + c) * 4;
      y[r * sy + c] = Clamp(((66 * px[0] + 129 * px[1] + 25 * px[2] + 128) >> 8) + 16);
    }
  }
  for (int r = 0; r < (f.height + 1) / 2; r++) {
    for (int c = 0; c < (f.width + 1) / 2; c++) {
      int R = 0, G = 0, B = 0, n = 0;
      for (int dy = 0; dy < 2; dy++) {
        for (int dx = 0; dx < 2; dx++) {
          int rr = r * 2 + dy, cc = c * 2 + dx;
          if (rr >= f.height || cc >= f.width) continue;
          const uint8_t* px = p + (rr * f.width + cc) * 4;
          R += px[0]; G += px[1]; B += px[2]; n++;
        }
      }
      R /= n; G /= n; B /= n;
      u[r * su + c] = Clamp(((-38 * R - 74 * G + 112 * B + 128) >> 8) + 128);
      v[r * sv + c] = Clamp(((112 * R - 94 * G - 18 * B + 128) >> 8) + 128);
    }
  }
}
static void Convert(const Frame& f, int format, uint8_t* out) {
  if (format == kI420) {
    int w = f.width, h = f.height, cw = (w + 1) / 2;
    ToI420(f, out, w, out + w * h, cw, out + w * h + cw * ((h + 1) / 2), cw);
    return;
  }
  // Byte positions of R, G, B and A in each output pixel, in memory order.
  static const int order[][4] = {{0}, {0}, {2, 1, 0, -1}, {2, 1, 0, 3}, {1, 2, 3, 0}, {0, 1, 2, 3}};
  int bpp = format == kRGB24 ? 3 : 4;
  size_t n = (size_t)f.width * f.height;
  for (size_t i = 0; i < n; i++) {
    for (int ch = 0; ch < 4; ch++) {
      if (order[format][ch] >= 0) out[i * bpp + order[format][ch]] = f.rgba[i * 4 + ch];
    }
  }
}

// ---- signalling ----
static std::string ChannelLine(const Channel& c) { return std::string("\n") + (c.reliable ? "1 " : "0 ") + c.label; }
static std::string ChannelLines(const Peer* p) {
  std::string s;
  for (auto& c : p->channels) s += ChannelLine(c);
  return s;
}
// Adds the channel unless one of its label is there; says whether it did.
static bool AddChannel(std::vector<Channel>& list, const Channel& c) {
  for (auto& own : list) {
    if (own.label == c.label) return false;
  }
  list.push_back(c);
  return true;
}
static std::string Tracks(const Peer* p) {
  return std::string(p->local->video ? "1 " : "0 ") + (p->local->audio ? "1" : "0");
}
static void Send(Peer* p, const std::string& msg) {
  p->outgoing.push_back(msg);
  p->stats.messagesSent++;
}
static void SetState(Peer* p, int state) {
  if (p->state == state) return;
  p->state = state;
  Log(LS_INFO, "peer state " + std::to_string(state));
}

API void SWIGRegisterExceptionCallbacks_WebRtcCSharp(ExceptionCallback application) {
  g_application = application;
}
API void SWIGRegisterExceptionArgumentCallbacks_WebRtcCSharp(ExceptionArgumentCallback argumentNull, ExceptionArgumentCallback argumentOutOfRange) {
  g_argumentNull = argumentNull;
  g_argumentOutOfRange = argumentOutOfRange;
}

// ---- WebRtcWrap ----
API char* CSharp_WebRtcCSharp_WebRtcWrap_GetWebRtcVersion() { return Dup("stand-in"); }
API char* CSharp_WebRtcCSharp_WebRtcWrap_GetVersion() { return Dup("WebRtcNative stand-in 1.0"); }
API int CSharp_WebRtcCSharp_WebRtcWrap_IsDebugBuild() {
#ifdef NDEBUG
  return 0;
#else
  return 1;
#endif
}
API void CSharp_WebRtcCSharp_WebRtcWrap_SetLogCallback(LogCallback cb, int severity) {
  g_log = cb;
  g_logSeverity = severity;
  Log(LS_INFO, "log callback set");
}
API void CSharp_WebRtcCSharp_WebRtcWrap_ResetLogCallback() { g_log = nullptr; }
API void CSharp_WebRtcCSharp_WebRtcWrap_SetDebugLogLevel(int severity) { g_logSeverity = severity; }
API void* CSharp_WebRtcCSharp_WebRtcWrap_Alloc(unsigned int size) {
  auto b = new MessageBuffer();
  b->data.reserve(size);
  return b;
}
API void CSharp_WebRtcCSharp_delete_MessageBuffer(MessageBuffer* b) { delete b; }
API unsigned int CSharp_WebRtcCSharp_MessageBuffer_size(MessageBuffer* b) { return (unsigned int)b->data.size(); }
API void CSharp_WebRtcCSharp_WebRtcWrap_Copy__SWIG_0(MessageBuffer* b, uint8_t* out, unsigned int length) {
  if (!b) return ArgumentNull("inputBuffer");
  if (!out) return ArgumentNull("outputBuffer");
  memcpy(out, b->data.data(), std::min<size_t>(length, b->data.size()));
}

// ---- containers ----
API void CSharp_WebRtcCSharp_delete_StringVector(StringVector* v) { delete v; }
API void CSharp_WebRtcCSharp_StringVector_Add(StringVector* v, const char* s) {
  if (!s) return ArgumentNull("x");
  v->v.push_back(s);
}
API unsigned int CSharp_WebRtcCSharp_StringVector_size(StringVector* v) { return (unsigned int)v->v.size(); }
API char* CSharp_WebRtcCSharp_StringVector_getitem(StringVector* v, int i) {
  if (i < 0 || i >= (int)v->v.size()) { OutOfRange("index"); return nullptr; }
  return Dup(v->v[i]);
}
API void* CSharp_WebRtcCSharp_new_IceServer() { return new IceServer(); }
API void CSharp_WebRtcCSharp_delete_IceServer(IceServer* s) { delete s; }
API void* CSharp_WebRtcCSharp_IceServer_urls_get(IceServer* s) { return &s->urls; }
API void CSharp_WebRtcCSharp_IceServer_username_set(IceServer* s, const char* v) { s->username = Str(v); }
API char* CSharp_WebRtcCSharp_IceServer_username_get(IceServer* s) { return Dup(s->username); }
API void CSharp_WebRtcCSharp_IceServer_password_set(IceServer* s, const char* v) { s->password = Str(v); }
API char* CSharp_WebRtcCSharp_IceServer_password_get(IceServer* s) { return Dup(s->password); }
API void CSharp_WebRtcCSharp_delete_IceServers(IceServers* v) { delete v; }
API void CSharp_WebRtcCSharp_IceServers_Add(IceServers* v, IceServer* s) {
  if (!s) return ArgumentNull("x");
  v->v.push_back(*s);
}
API unsigned int CSharp_WebRtcCSharp_IceServers_size(IceServers* v) { return (unsigned int)v->v.size(); }
API void* CSharp_WebRtcCSharp_IceServers_getitem(IceServers* v, int i) {
  if (i < 0 || i >= (int)v->v.size()) { OutOfRange("index"); return nullptr; }
  return &v->v[i];
}
API void* CSharp_WebRtcCSharp_new_PeerIdentity__SWIG_0() { return new PeerIdentity(); }
API void CSharp_WebRtcCSharp_delete_PeerIdentity(PeerIdentity* p) { delete p; }
API void CSharp_WebRtcCSharp_PeerIdentity_groupId_set(PeerIdentity* p, int v) { p->groupId = v; }
API int CSharp_WebRtcCSharp_PeerIdentity_groupId_get(PeerIdentity* p) { return p->groupId; }
API void CSharp_WebRtcCSharp_PeerIdentity_peerId_set(PeerIdentity* p, int v) { p->peerId = v; }
API int CSharp_WebRtcCSharp_PeerIdentity_peerId_get(PeerIdentity* p) { return p->peerId; }
API void CSharp_WebRtcCSharp_delete_PeerIdentityVector(PeerIdentityVector* v) { delete v; }
API unsigned int CSharp_WebRtcCSharp_PeerIdentityVector_size(PeerIdentityVector* v) { return (unsigned int)v->v.size(); }
API void* CSharp_WebRtcCSharp_PeerIdentityVector_getitem(PeerIdentityVector* v, int i) {
  if (i < 0 || i >= (int)v->v.size()) { OutOfRange("index"); return nullptr; }
  return &v->v[i];
}

// ---- configs ----
API void* CSharp_WebRtcCSharp_new_PeerFactoryConfig() { return new PeerFactoryConfig(); }
API void CSharp_WebRtcCSharp_delete_PeerFactoryConfig(PeerFactoryConfig* c) { delete c; }
API void* CSharp_WebRtcCSharp_new_PeerConfig() { return new PeerConfig(); }
API void CSharp_WebRtcCSharp_delete_PeerConfig(PeerConfig* c) { delete c; }
API void* CSharp_WebRtcCSharp_PeerConfig_servers_get(PeerConfig* c) { return &c->servers; }
API void CSharp_WebRtcCSharp_PeerConfig_identity_set(PeerConfig* c, PeerIdentity* id) { c->identity = id ? *id : PeerIdentity(); }
API void* CSharp_WebRtcCSharp_new_MediaConfig() { return new MediaConfig(); }
API void CSharp_WebRtcCSharp_delete_MediaConfig(MediaConfig* c) { delete c; }
API void* CSharp_WebRtcCSharp_MediaConfig_videoCodecs_get(MediaConfig* c) { return &c->videoCodecs; }
#define BOOL_FIELD(T, f) API void CSharp_WebRtcCSharp_##T##_##f##_set(T* c, int v) { c->f = v != 0; }
#define INT_FIELD(T, f) API void CSharp_WebRtcCSharp_##T##_##f##_set(T* c, int v) { c->f = v; }
#define STRING_FIELD(T, f) API void CSharp_WebRtcCSharp_##T##_##f##_set(T* c, const char* v) { c->f = Str(v); }
BOOL_FIELD(MediaConfig, audio)
BOOL_FIELD(MediaConfig, video)
BOOL_FIELD(MediaConfig, return_local_video)
BOOL_FIELD(MediaConfig, force_ideal_width)
BOOL_FIELD(MediaConfig, force_ideal_height)
BOOL_FIELD(MediaConfig, audio_access)
BOOL_FIELD(MediaConfig, parallel_processing)
BOOL_FIELD(MediaConfig, frame_buffer)
STRING_FIELD(MediaConfig, videoDeviceName)
STRING_FIELD(MediaConfig, audioDeviceName)
STRING_FIELD(MediaConfig, audioOutputDevice)
STRING_FIELD(MediaConfig, profileLevel)
STRING_FIELD(MediaConfig, videoContentHint)
INT_FIELD(MediaConfig, idealWidth)
INT_FIELD(MediaConfig, idealHeight)
INT_FIELD(MediaConfig, minWidth)
INT_FIELD(MediaConfig, minHeight)
INT_FIELD(MediaConfig, maxWidth)
INT_FIELD(MediaConfig, maxHeight)
INT_FIELD(MediaConfig, idealFrameRate)
INT_FIELD(MediaConfig, maxFrameRate)
INT_FIELD(MediaConfig, minFrameRate)
INT_FIELD(MediaConfig, videoBitrateAs)
INT_FIELD(MediaConfig, videoBitrateKbits)
API void* CSharp_WebRtcCSharp_new_AudioOptions() { return new AudioOptions(); }
API void CSharp_WebRtcCSharp_delete_AudioOptions(AudioOptions* o) { delete o; }
API void CSharp_WebRtcCSharp_AudioOptions_echo_cancellation_set_set(AudioOptions* o, int v) { o->ecSet = v != 0; }
API void CSharp_WebRtcCSharp_AudioOptions_echo_cancellation_set(AudioOptions* o, int v) { o->ec = v != 0; }
API void CSharp_WebRtcCSharp_AudioOptions_noise_suppression_set_set(AudioOptions* o, int v) { o->nsSet = v != 0; }
API void CSharp_WebRtcCSharp_AudioOptions_noise_suppression_set(AudioOptions* o, int v) { o->ns = v != 0; }
API void CSharp_WebRtcCSharp_AudioOptions_auto_gain_control_set_set(AudioOptions* o, int v) { o->agcSet = v != 0; }
API void CSharp_WebRtcCSharp_AudioOptions_auto_gain_control_set(AudioOptions* o, int v) { o->agc = v != 0; }

// ---- factory ----
static std::shared_ptr<StreamState> LocalStream(const MediaConfig* m) {
  auto s = std::make_shared<StreamState>();
  s->config = *m;
  s->video = m->video;
  s->audio = m->audio;
  return s;
}
API void* CSharp_WebRtcCSharp_PeerFactory_Create() {
  Log(LS_INFO, "factory created");
  return new PeerFactory();
}
API void CSharp_WebRtcCSharp_delete_PeerFactory(PeerFactory* f) { delete f; }
API int CSharp_WebRtcCSharp_PeerFactory_Initialize__SWIG_0(PeerFactory*, PeerFactoryConfig* c) {
  if (!c) { ArgumentNull("config"); return 0; }
  Log(LS_INFO, "factory initialized");
  return 1;
}
API void* CSharp_WebRtcCSharp_PeerFactory_CreatePollingPeer(PeerFactory*, PeerConfig* c, MediaConfig* m, int renegotiation) {
  if (!c) { ArgumentNull("configuration"); return nullptr; }
  if (!m) { ArgumentNull("mediaConfig"); return nullptr; }
  auto p = new Peer();
  p->config = *c;
  p->local = LocalStream(m);
  p->renegotiation = renegotiation != 0;
  g_peers.insert(p);
  Log(LS_INFO, "peer created with " + std::to_string(c->servers.v.size()) + " ice servers, identity " +
      std::to_string(c->identity.groupId) + "/" + std::to_string(c->identity.peerId));
  return p;
}
API void* CSharp_WebRtcCSharp_PeerFactory_CreatePollingMediaStream(PeerFactory*, MediaConfig* m, AudioOptions* o) {
  if (!m) { ArgumentNull("mediaConfig"); return nullptr; }
  if (o) Log(LS_INFO, "audio options aec=" + std::to_string(o->ec) + " ns=" + std::to_string(o->ns) + " agc=" + std::to_string(o->agc));
  return new MediaStream{LocalStream(m)};
}
API void* CSharp_WebRtcCSharp_PeerFactory_GetVideoDevices(PeerFactory*) {
  auto v = new StringVector();
  for (auto& d : g_videoDevices) v->v.push_back(d.first);
  return v;
}
API void* CSharp_WebRtcCSharp_PeerFactory_GetVideoInput(PeerFactory*) { return new VideoInput(); }
API void* CSharp_WebRtcCSharp_PeerFactory_GetAudioInput(PeerFactory*) { return new AudioInput(); }
API void* CSharp_WebRtcCSharp_PeerFactory_GetAudioOutput(PeerFactory*) { return new AudioOutput(); }
API void* CSharp_WebRtcCSharp_PeerFactory_GetAudioManager(PeerFactory*) { return new AudioManager(); }

// ---- peers ----
API void CSharp_WebRtcCSharp_delete_PollingPeer(Peer* p) {
  g_peers.erase(p);
  delete p;
}
API void CSharp_WebRtcCSharp_PollingPeer_CreateOffer(Peer* p) {
  if (p->state == Initialized || p->state == Disconnected) SetState(p, Connecting);
  Send(p, "OFFER\n" + Tracks(p) + ChannelLines(p));
}
API void CSharp_WebRtcCSharp_PollingPeer_Update(Peer* p) {
  if (p->state != Connected || p->local->mute) return;
  auto& cfg = p->local->config;
  auto vd = g_videoDevices.find(cfg.videoDeviceName);
  if (p->local->video && vd != g_videoDevices.end() && vd->second.seq > p->lastVideoSeq) {
    const Frame& f = vd->second.frame;
    p->lastVideoSeq = vd->second.seq;
    Send(p, "VIDEO\n" + std::to_string(f.width) + " " + std::to_string(f.height) + " " +
         std::to_string(f.rotation) + "\n" + Encode(f.rgba.data(), f.rgba.size()));
    p->stats.framesSent++;
  }
}
API void CSharp_WebRtcCSharp_PollingPeer_Close(Peer* p) {
  if (p->state == Connecting || p->state == Connected) Send(p, "CLOSE");
  SetState(p, Disconnected);
}
API void CSharp_WebRtcCSharp_PollingPeer_Cleanup(Peer* p) {
  CSharp_WebRtcCSharp_PollingPeer_Close(p);
  p->channels.clear();
  p->inbox.clear();
}
API void CSharp_WebRtcCSharp_PollingPeer_RestartIce(Peer* p) {
  Log(LS_INFO, "ice restart");
  if (p->renegotiation) p->negotiationNeeded = true;
  else if (p->state == Connected) CSharp_WebRtcCSharp_PollingPeer_CreateOffer(p);
}
API int CSharp_WebRtcCSharp_PollingPeer_GetConnectionState(Peer* p) { return p->state; }
API int CSharp_WebRtcCSharp_PollingPeer_HasSignalingMessage(Peer* p) { return !p->outgoing.empty(); }
API char* CSharp_WebRtcCSharp_PollingPeer_DequeueSignalingMessage(Peer* p) {
  if (p->outgoing.empty()) return nullptr;
  std::string m = p->outgoing.front();
  p->outgoing.pop_front();
  return Dup(m);
}
// The channels in a message's remaining lines. An offer or answer puts them ahead of the peer's
// own, so both sides keep the offerer's order; a channel made after connecting goes after them,
// as it did on the side that made it.
static void ReadChannels(Peer* p, std::istream& in, bool theirsFirst) {
  std::vector<Channel> theirs;
  std::string line;
  while (std::getline(in, line)) {
    if (line.size() >= 2) theirs.push_back({line.substr(2), line[0] == '1'});
  }
  std::vector<Channel> merged = theirsFirst ? theirs : p->channels;
  for (auto& c : theirsFirst ? p->channels : theirs) AddChannel(merged, c);
  p->channels = merged;
}
API void CSharp_WebRtcCSharp_PollingPeer_AddSignalingMessage(Peer* p, const char* msg) {
  if (!msg) return ArgumentNull("msg");
  std::istringstream in(msg);
  std::string type, line;
  std::getline(in, type);
  p->stats.messagesReceived++;
  Log(LS_VERBOSE, "signaling message " + type);
  if (type == "OFFER" || type == "ANSWER") {
    int video = 0, audio = 0;
    std::getline(in, line);
    std::istringstream(line) >> video >> audio;
    p->remote->video = video != 0;
    p->remote->audio = audio != 0;
    ReadChannels(p, in, true);
    if (type == "OFFER") Send(p, "ANSWER\n" + Tracks(p) + ChannelLines(p));
    SetState(p, Connected);
  } else if (type == "CHANNEL") {
    ReadChannels(p, in, false);
  } else if (type == "CLOSE") {
    SetState(p, Disconnected);
  } else if (p->state != Connected) {
    Log(LS_WARNING, "dropped " + type + " before connect");
  } else if (type == "DATA") {
    int index = 0;
    std::getline(in, line);
    index = atoi(line.c_str());
    std::getline(in, line);
    p->inbox.push_back({index, Decode(line)});
    p->stats.bytesReceived += p->inbox.back().second.size();
  } else if (type == "VIDEO") {
    Frame f;
    std::getline(in, line);
    std::istringstream(line) >> f.width >> f.height >> f.rotation;
    std::getline(in, line);
    f.rgba = Decode(line);
    p->remote->video = true;
    p->stats.framesReceived++;
    if (p->remote->mute || f.rgba.size() != (size_t)f.width * f.height * 4) return;
    p->remote->frame = std::move(f);
    p->remote->hasFrame = true;
  } else if (type == "AUDIO") {
    AudioChunk c;
    std::getline(in, line);
    std::istringstream(line) >> c.rate >> c.channels;
    std::getline(in, line);
    auto bytes = Decode(line);
    c.samples.resize(bytes.size() / 2);
    memcpy(c.samples.data(), bytes.data(), c.samples.size() * 2);
    p->remote->audio = true;
    p->stats.audioReceived++;
    if (p->remote->mute) return;
    Push(p->local->config.audioOutputDevice.empty() ? p->remote->audioQueue : p->toOutput, std::move(c));
  } else {
    Log(LS_ERROR, "invalid signaling message " + type);
  }
}
API void CSharp_WebRtcCSharp_PollingPeer_CreateDataChannel(Peer* p, const char* label, int reliable) {
  if (!label) return ArgumentNull("label");
  if (!AddChannel(p->channels, {label, reliable != 0})) return;
  if (p->state != Connected) return;
  if (p->renegotiation) p->negotiationNeeded = true;
  Send(p, "CHANNEL" + ChannelLine(p->channels.back()));
}
API int CSharp_WebRtcCSharp_PollingPeer_CountOpenedDataChannels(Peer* p) {
  return p->state == Connected ? (int)p->channels.size() : 0;
}
API int CSharp_WebRtcCSharp_PollingPeer_DequeueDataChannelMessage(Peer* p, int* index, MessageBuffer* b) {
  if (!b) { ArgumentNull("buffer"); return 0; }
  if (p->inbox.empty()) return 0;
  *index = p->inbox.front().first;
  b->data = std::move(p->inbox.front().second);
  p->inbox.pop_front();
  return 1;
}
API char* CSharp_WebRtcCSharp_PollingPeer_GetDataChannelLabel(Peer* p, int i) {
  if (i < 0 || i >= (int)p->channels.size()) { OutOfRange("index"); return nullptr; }
  return Dup(p->channels[i].label);
}
API int CSharp_WebRtcCSharp_PollingPeer_Send(Peer* p, int i, const uint8_t* data, unsigned int offset, unsigned int length) {
  if (!data) { ArgumentNull("inputBuffer"); return 0; }
  if (p->state != Connected || i < 0 || i >= (int)p->channels.size()) {
    Log(LS_WARNING, "send on channel " + std::to_string(i) + " that is not open");
    return 0;
  }
  Send(p, "DATA\n" + std::to_string(i) + "\n" + Encode(data + offset, length));
  p->stats.bytesSent += length;
  return 1;
}
API int CSharp_WebRtcCSharp_PollingPeer_DequeueNegotiationNeeded(Peer* p) {
  bool needed = p->negotiationNeeded;
  p->negotiationNeeded = false;
  return needed;
}
API void* CSharp_WebRtcCSharp_PollingPeer_GetRemoteStream(Peer* p) {
  return p->state == Connected ? new MediaStream{p->remote} : nullptr;
}
API void CSharp_WebRtcCSharp_PollingPeer_ReplaceLocalStream(Peer* p, MediaStream* s) {
  p->local = s ? s->s : LocalStream(&p->local->config);
  if (!s) p->local->video = p->local->audio = false;
  p->lastVideoSeq = 0;
  if (p->renegotiation && p->state == Connected) p->negotiationNeeded = true;
}
API char* CSharp_WebRtcCSharp_PollingPeer_DequeueStats(Peer* p) {
  const Stats& s = p->stats;
  std::ostringstream o;
  o << "{\"state\":" << p->state << ",\"messagesSent\":" << s.messagesSent << ",\"bytesSent\":" << s.bytesSent
    << ",\"messagesReceived\":" << s.messagesReceived << ",\"bytesReceived\":" << s.bytesReceived
    << ",\"framesSent\":" << s.framesSent << ",\"framesReceived\":" << s.framesReceived
    << ",\"audioSent\":" << s.audioSent << ",\"audioReceived\":" << s.audioReceived << "}";
  return Dup(o.str());
}

// ---- streams and frames ----
API void CSharp_WebRtcCSharp_delete_IPollingMediaStream(MediaStream* s) { delete s; }
API int CSharp_WebRtcCSharp_IPollingMediaStream_HasVideoTrack(MediaStream* s) { return s->s->video; }
API int CSharp_WebRtcCSharp_IPollingMediaStream_HasAudioTrack(MediaStream* s) { return s->s->audio; }
API int CSharp_WebRtcCSharp_IPollingMediaStream_IsMute(MediaStream* s) { return s->s->mute; }
API void CSharp_WebRtcCSharp_IPollingMediaStream_SetMute(MediaStream* s, int v) { s->s->mute = v != 0; }
API void CSharp_WebRtcCSharp_IPollingMediaStream_SetVolume(MediaStream* s, double v) { s->s->volume = v; }
API int CSharp_WebRtcCSharp_IPollingMediaStream_HasFrame(MediaStream* s) { return s->s->hasFrame; }
API void* CSharp_WebRtcCSharp_IPollingMediaStream_GetFrame(MediaStream* s) {
  return s->s->hasFrame ? new LazyFrame{s->s->frame} : nullptr;
}
API void CSharp_WebRtcCSharp_IPollingMediaStream_FreeCurrentImage(MediaStream* s) { s->s->hasFrame = false; }
API int CSharp_WebRtcCSharp_IPollingMediaStream_GetWidth(MediaStream* s) { return s->s->frame.width; }
API int CSharp_WebRtcCSharp_IPollingMediaStream_GetHeight(MediaStream* s) { return s->s->frame.height; }
API int CSharp_WebRtcCSharp_IPollingMediaStream_GetRotation(MediaStream* s) { return s->s->frame.rotation; }
API void* CSharp_WebRtcCSharp_IPollingMediaStream_DequeueAudioFrames(MediaStream* s) {
  auto& q = s->s->audioQueue;
  if (q.empty()) return nullptr;
  auto f = new AudioFrames{std::move(q.front())};
  q.pop_front();
  for (auto& v : f->chunk.samples) v = (int16_t)std::max(-32768.0, std::min(32767.0, v * s->s->volume));
  return f;
}
API unsigned int CSharp_WebRtcCSharp_IPollingMediaStream_CalculateByteSize(MediaStream* s, int format) {
  return ByteSize(s->s->frame, format);
}
API unsigned int CSharp_WebRtcCSharp_IPollingMediaStream_GetImageData(MediaStream* s, int format, uint8_t* out, unsigned int length) {
  if (!out) { ArgumentNull("ptrToBuffer"); return 0; }
  uint32_t need = ByteSize(s->s->frame, format);
  if (need == 0 || length < need) return 0;
  Convert(s->s->frame, format, out);
  return need;
}
API void CSharp_WebRtcCSharp_delete_LazyFrame(LazyFrame* f) { delete f; }
API int CSharp_WebRtcCSharp_LazyFrame_GetWidth(LazyFrame* f) { return f->frame.width; }
API int CSharp_WebRtcCSharp_LazyFrame_GetHeight(LazyFrame* f) { return f->frame.height; }
API int CSharp_WebRtcCSharp_LazyFrame_GetRotation(LazyFrame* f) { return f->frame.rotation; }
API void CSharp_WebRtcCSharp_LazyFrame_ToBufferI420p(LazyFrame* f, uint8_t* y, int sy, uint8_t* u, int su, uint8_t* v, int sv) {
  if (!y || !u || !v) return ArgumentNull(!y ? "dst_y" : !u ? "dst_u" : "dst_v");
  ToI420(f->frame, y, sy, u, su, v, sv);
}
API void CSharp_WebRtcCSharp_delete_AudioFrames(AudioFrames* f) { delete f; }
API unsigned int CSharp_WebRtcCSharp_AudioFrames_GetNumberOfChannels(AudioFrames* f) { return f->chunk.channels; }
API unsigned int CSharp_WebRtcCSharp_AudioFrames_GetNumberOfFrames(AudioFrames* f) {
  return f->chunk.channels ? (unsigned int)f->chunk.samples.size() / f->chunk.channels : 0;
}
API int CSharp_WebRtcCSharp_AudioFrames_GetSampleRate(AudioFrames* f) { return f->chunk.rate; }
API unsigned int CSharp_WebRtcCSharp_AudioFrames_GetArrayLength(AudioFrames* f) { return (unsigned int)f->chunk.samples.size(); }
API int CSharp_WebRtcCSharp_AudioFrames_GetData(AudioFrames* f, int16_t* out, unsigned int length) {
  if (!out) { ArgumentNull("array_ptr"); return 0; }
  if (length < f->chunk.samples.size()) return 0;
  memcpy(out, f->chunk.samples.data(), f->chunk.samples.size() * 2);
  return 1;
}

// ---- devices ----
API void CSharp_WebRtcCSharp_delete_VideoInput(VideoInput* v) { delete v; }
API void CSharp_WebRtcCSharp_VideoInput_AddDevice(VideoInput*, const char* name, int w, int h, int fps) {
  if (!name) return ArgumentNull("name");
  g_videoDevices[name] = VideoDevice{w, h, fps};
  Log(LS_INFO, "video device " + std::string(name) + " added");
}
API void CSharp_WebRtcCSharp_VideoInput_RemoveDevice(VideoInput*, const char* name) {
  if (!name) return ArgumentNull("name");
  g_videoDevices.erase(name);
}
API int CSharp_WebRtcCSharp_VideoInput_UpdateFrame(VideoInput*, const char* name, const uint8_t* data, int length, int w, int h, int rotation, int firstRowIsBottom) {
  if (!name) { ArgumentNull("name"); return 0; }
  if (!data) { ArgumentNull("data"); return 0; }
  auto d = g_videoDevices.find(name);
  if (d == g_videoDevices.end() || w <= 0 || h <= 0 || length < w * h * 4) return 0;
  Frame& f = d->second.frame;
  f.width = w;
  f.height = h;
  f.rotation = rotation;
  f.rgba.resize((size_t)w * h * 4);
  for (int r = 0; r < h; r++) {
    memcpy(&f.rgba[(size_t)r * w * 4], data + (size_t)(firstRowIsBottom ? h - 1 - r : r) * w * 4, (size_t)w * 4);
  }
  d->second.seq = ++g_frameSeq;
  return 1;
}
API void CSharp_WebRtcCSharp_delete_AudioInput(AudioInput* a) { delete a; }
API void CSharp_WebRtcCSharp_AudioInput_AddDevice(AudioInput*, const char* name) {
  if (!name) return ArgumentNull("name");
  g_audioDevices.insert(name);
  Log(LS_INFO, "audio device " + std::string(name) + " added");
}
API void CSharp_WebRtcCSharp_AudioInput_RemoveDevice(AudioInput*, const char* name) {
  if (!name) return ArgumentNull("name");
  g_audioDevices.erase(name);
}
API int CSharp_WebRtcCSharp_AudioInput_UpdateFrame(AudioInput*, const char* name, int rate, int channels, const int16_t* data, int length) {
  if (!name) { ArgumentNull("name"); return -1; }
  if (!data) { ArgumentNull("data"); return -1; }
  if (!g_audioDevices.count(name) || length < 0) return -1;
  // Only peers connected now and recording now get these samples.
  for (Peer* p : g_peers) {
    if (!g_allowRecording || p->state != Connected || p->local->mute || !p->local->audio ||
        p->local->config.audioDeviceName != name) continue;
    Send(p, "AUDIO\n" + std::to_string(rate) + " " + std::to_string(channels) + "\n" +
         Encode((const uint8_t*)data, (size_t)length * 2));
    p->stats.audioSent++;
  }
  return length;
}
API void CSharp_WebRtcCSharp_delete_AudioOutput(AudioOutput* a) { delete a; }
API int CSharp_WebRtcCSharp_AudioOutput_AddDevice(AudioOutput*, const char* name) {
  if (!name) { ArgumentNull("name"); return -1; }
  for (size_t i = 0; i < g_outputs.size(); i++) {
    if (g_outputs[i].name == name) return (int)i;
  }
  g_outputs.push_back(OutputDevice{name});
  return (int)g_outputs.size() - 1;
}
API void CSharp_WebRtcCSharp_AudioOutput_Update(AudioOutput*) {
  for (Peer* p : g_peers) {
    for (auto& o : g_outputs) {
      if (o.name != p->local->config.audioOutputDevice) continue;
      auto& q = o.queues[{p->config.identity.groupId, p->config.identity.peerId}];
      for (auto& c : p->toOutput) q.push_back(std::move(c));
      p->toOutput.clear();
    }
  }
}
API void* CSharp_WebRtcCSharp_AudioOutput_GetTrackIdentity(AudioOutput*, int id) {
  auto v = new PeerIdentityVector();
  if (id < 0 || id >= (int)g_outputs.size()) { OutOfRange("id"); return v; }
  for (auto& q : g_outputs[id].queues) v->v.push_back(PeerIdentity{q.first.first, q.first.second});
  return v;
}
// Nearest sample for the rate; each output channel mixes the input channels that fall on it, or copies one.
static AudioChunk Resample(const AudioChunk& c, int rate, int channels) {
  AudioChunk out{rate, channels};
  size_t frames = c.rate > 0 && c.channels > 0 ? c.samples.size() / c.channels * rate / c.rate : 0;
  for (size_t i = 0; i < frames; i++) {
    const int16_t* in = &c.samples[i * c.rate / rate * c.channels];
    for (int ch = 0; ch < channels; ch++) {
      int sum = 0, n = 0;
      for (int k = ch; k < c.channels; k += channels, n++) sum += in[k];
      out.samples.push_back((int16_t)(n ? sum / n : in[ch % c.channels]));
    }
  }
  return out;
}
API int CSharp_WebRtcCSharp_AudioOutput_DequeueAudioSamples(AudioOutput*, int id, int groupId, int peerId, int rate, int channels, int16_t* out, int length) {
  if (!out) { ArgumentNull("array_ptr"); return 0; }
  if (id < 0 || id >= (int)g_outputs.size()) { OutOfRange("id"); return 0; }
  auto q = g_outputs[id].queues.find({groupId, peerId});
  if (q == g_outputs[id].queues.end() || rate <= 0 || channels <= 0) return 0;
  int n = 0;
  while (!q->second.empty() && n + channels <= length) {
    AudioChunk& c = q->second.front();
    if (c.rate != rate || c.channels != channels) c = Resample(c, rate, channels);
    int take = std::min((int)c.samples.size(), (length - n) / channels * channels);
    std::copy(c.samples.begin(), c.samples.begin() + take, out + n);
    c.samples.erase(c.samples.begin(), c.samples.begin() + take);
    n += take;
    if (c.samples.empty()) q->second.pop_front();
  }
  return n;
}
API void CSharp_WebRtcCSharp_delete_AudioManager(AudioManager* a) { delete a; }
API void CSharp_WebRtcCSharp_AudioManager_SetAllowRecording(AudioManager*, int v) {
  g_allowRecording = v != 0;
  Log(LS_INFO, std::string("recording ") + (v ? "allowed" : "stopped"));
}
API void CSharp_WebRtcCSharp_AudioManager_SetAllowAEC(AudioManager*, int v) { g_aec = v != 0; Log(LS_INFO, "aec " + std::to_string(v)); }
API void CSharp_WebRtcCSharp_AudioManager_SetAllowNS(AudioManager*, int v) { g_ns = v != 0; Log(LS_INFO, "ns " + std::to_string(v)); }
API void CSharp_WebRtcCSharp_AudioManager_SetAllowAGC(AudioManager*, int v) { g_agc = v != 0; Log(LS_INFO, "agc " + std::to_string(v)); }
