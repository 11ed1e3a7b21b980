/*
 * Holds the remote peer's latest sensor frames and video frames in ring buffers and returns an
 * entry up to NetworkBufferFrames behind the newest, clamped to what is stored. Video frames are
 * copied into RenderTextures owned by this class. After ConfigureVideoPlayback is given a positive
 * fps, GetVideoFrame changes frame at most once per interval; otherwise it returns the newest
 * frame on every call. Each video slot records a sequence number, which the displayed-frame
 * tracking uses. Both capacities are 1, so reads currently always return the newest entry.
 */
using UnityEngine;

public class RemoteBufferManager
{
    private SensorNetworkFrame[] _sensorBuffer = new SensorNetworkFrame[MaxSensorBufferedFrames];
    private int _sensorBufferCount = 0; // Number of valid frames in buffer
    private int _sensorBufferWriteIndex = 0; // Next write position
    /// <summary>
    /// Clamped to the number of stored frames minus one, so with one slot it acts as 0.
    /// </summary>
    public int NetworkBufferFrames { get; set; } = 2;
    public int NetworkLerpFrames { get; set; } = 2;


    /// <summary>
    /// With a capacity of 1, the write index is always 0 and each push replaces the previous frame.
    /// </summary>
    private const int MaxSensorBufferedFrames = 1;

    public void PushSensorFrame(SensorNetworkFrame frame)
    {

        // Ensure buffer is large enough
        if (_sensorBuffer == null || _sensorBuffer.Length != MaxSensorBufferedFrames)
        {
            _sensorBuffer = new SensorNetworkFrame[MaxSensorBufferedFrames];
        }

        // Store in ring buffer
        _sensorBuffer[_sensorBufferWriteIndex] = frame;
        // The index wraps at capacity; for example, with 4 slots, index 3 goes to 0.
        _sensorBufferWriteIndex = (_sensorBufferWriteIndex + 1) % MaxSensorBufferedFrames;
        if (_sensorBufferCount < MaxSensorBufferedFrames) _sensorBufferCount++;
    }

    public SensorNetworkFrame GetSensorFrame(SensorNetworkFrame fallback)
    {
        // Before the first push, the caller's fallback is returned.
        if (_sensorBuffer == null || _sensorBufferCount == 0) return fallback;

        // Get current read position (offset behind write position)
        int latestIndex = Mathf.Min(_sensorBufferCount - 1, MaxSensorBufferedFrames - 1);
        int frameOffset = Mathf.Clamp(NetworkBufferFrames, 0, latestIndex);
        // For example, with 4 slots, write index 1, count 4 and an offset of 2, the newest slot is
        // (1-1+8)%4=0, minus 2 gives -2, and the next line wraps it to 2.
        int readIndex = (_sensorBufferWriteIndex - 1 + MaxSensorBufferedFrames * 2) % MaxSensorBufferedFrames - frameOffset;
        readIndex = (readIndex + MaxSensorBufferedFrames) % MaxSensorBufferedFrames;

        return _sensorBuffer[readIndex];
    }

    // Video frame buffer: keep whole textures so we stay locked to correctly sequenced frames
    private RenderTexture[] _videoBuffer = new RenderTexture[MaxVideoBufferedFrames];
    private const int MaxVideoBufferedFrames = 1;
    private int _videoBufferCount = 0;
    private int _videoBufferWriteIndex = 0;

    // Buffering synth state
    private int _videoFrameSequence = 0;
    private int _consecutiveReuseCount = 0;
    private int[] _videoBufferSequence = new int[MaxVideoBufferedFrames];
    /// <summary>
    /// -1 means no frame has been chosen yet, which forces a pick on the next paced GetVideoFrame
    /// call.
    /// </summary>
    private int _currentVideoDisplayIndex = -1;  // Track which frame we're currently displaying
    private int _lastDisplayedVideoSequence = -1;  // Debug: last sequence number we displayed
    private float _videoFrameInterval = 0f;
    private float _videoNextDisplayTime = 0f;
    private bool _videoConfigured = false;
    private float _lastVideoFps = -1f;


    /// <summary>
    /// Pregenerate frame interval
    /// </summary>
    public void ConfigureVideoPlayback(float fps)
    {
        // A non-positive fps turns pacing off, so GetVideoFrame returns the newest frame on every
        // call.
        if (fps <= 0f)
        {
            _videoConfigured = false;
            _videoFrameInterval = 0f;
            _lastVideoFps = fps;
            return;
        }

        // If FPShasn't changed since last time, don't bother
        if (_videoConfigured && Mathf.Approximately(_lastVideoFps, fps))
        {
            return;
        }

        _lastVideoFps = fps;
        _videoFrameInterval = 1f / fps;
        _videoConfigured = true;
        // Sets the next display time to now, so the first paced call picks a frame immediately.
        _videoNextDisplayTime = Time.unscaledTime;

        _currentVideoDisplayIndex = -1;
        _lastDisplayedVideoSequence = -1;
        _consecutiveReuseCount = 0;
    }

    /// <summary>
    /// Push a successful texture from OnFrameReceived
    /// </summary>
    public void PushVideoFrame(RenderTexture src)
    {
        if (src == null) return;

        if (_videoBuffer == null || _videoBuffer.Length == 0)
        {
            _videoBuffer = new RenderTexture[MaxVideoBufferedFrames];
            _videoBufferSequence = new int[MaxVideoBufferedFrames];
        }

        int writeIndex = _videoBufferWriteIndex;

        // Ensure the slot RT matches the source dimensions/format
        var existing = _videoBuffer[writeIndex];
        // A slot is reallocated when size or format differ; the old texture is released and
        // destroyed because this class owns the slot textures.
        if (existing == null
            || existing.width != src.width
            || existing.height != src.height
            || existing.format != src.format)
        {
            if (existing != null)
            {
                existing.Release();
                Object.Destroy(existing);
            }

            var newRtInstance = new RenderTexture(src.descriptor);
            newRtInstance.Create();
            _videoBuffer[ writeIndex] = newRtInstance;
        }

        // The source is copied into the slot, so the stored frame does not depend on the caller's
        // texture.
        Graphics.Blit(src, _videoBuffer[writeIndex]);
        _videoBufferSequence[writeIndex] = _videoFrameSequence;
        _videoFrameSequence++;

        _videoBufferWriteIndex = (_videoBufferWriteIndex + 1) % _videoBuffer.Length;
        if (_videoBufferCount < _videoBuffer.Length) _videoBufferCount++;
    }

    /// <summary>
    /// Grabs a frame from near real-time
    /// </summary>
    public RenderTexture GetVideoFrame()
    {
        // Returns null until a frame has been pushed.
        if (_videoBufferCount == 0) return null;

        int displayIndex;
        
        // video buffering mode
        if (!_videoConfigured || _videoFrameInterval <= 0f)
        {
            // Unpaced mode returns the slot written most recently.
            displayIndex = (_videoBufferWriteIndex - 1 + _videoBuffer.Length) % _videoBuffer.Length;
            _currentVideoDisplayIndex = displayIndex;
        }
        else
        {
            float now = Time.unscaledTime;

            // Advance to the next frame when interval elapses
            if (now >= _videoNextDisplayTime || _currentVideoDisplayIndex < 0)
            {
                // The next deadline counts from now, not from the old deadline, so late calls do
                // not catch up in bursts.
                _videoNextDisplayTime = now + _videoFrameInterval;

                int latestIndex = Mathf.Min(_videoBufferCount - 1, _videoBuffer.Length - 1);
                int frameOffset = Mathf.Clamp(NetworkBufferFrames, 0, latestIndex);
                displayIndex = (_videoBufferWriteIndex - 1 + _videoBuffer.Length - frameOffset + _videoBuffer.Length) % _videoBuffer.Length;
                _currentVideoDisplayIndex = displayIndex;
            }
            else
            {
                displayIndex = _currentVideoDisplayIndex;
            }
        }

        // Debug current frame we are trying to display. 
        _lastDisplayedVideoSequence = _videoBufferSequence[displayIndex];

        // The returned texture belongs to the buffer and can be destroyed later when its slot is
        // reallocated after a size or format change.
        return _videoBuffer[displayIndex];
    }

    /// <summary>
    /// Validate frame order
    /// </summary>
    private void CheckFrameOrder(int seq)
    {
        // Compares a sequence number with the last displayed one. It logs only the first of a run
        // of reuses, logs skipped frames and older frames, and resets the reuse count when the
        // sequence changes.
        if (_lastDisplayedVideoSequence < 0)
        {
            _consecutiveReuseCount = 0;
            return;
        }
        if (seq == _lastDisplayedVideoSequence)
        {
            _consecutiveReuseCount++;
            if (_consecutiveReuseCount == 1)
            {
                Debug.Log($"[RemoteBufferManager] Reusing video frame seq={seq} at t={Time.unscaledTime:0.000}s");

            }
        }
        else
        {
            if (seq > _lastDisplayedVideoSequence + 1)
            {
                // For example, last 5 and now 8 gives 2 skipped frames.
                int skipped = seq - _lastDisplayedVideoSequence - 1;
                {
                    Debug.Log($"[RemoteBufferManager] Skipped {skipped} video frames: last={_lastDisplayedVideoSequence}, now={seq}, bufferCount={_videoBufferCount}");
                }
            }
            else if (seq < _lastDisplayedVideoSequence)
            {
                Debug.Log($"[RemoteBufferManager] Displaying older video frame seq={seq} after newer seq={_lastDisplayedVideoSequence} (out of order)");
            }
            _consecutiveReuseCount = 0;
        }
    }

}
