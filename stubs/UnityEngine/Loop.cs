// Stand-in for the Unity engine: the frame loop Unity itself runs, coroutines, Time, Application
// and Debug. EngineLoop is this stand-in's own addition, for the start program and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames in Unity's order: Start before the first Update, Update, coroutines, rendering
    /// (OnRenderImage into the screen texture), end of frame, then quitting. Time follows real
    /// time plus whatever a caller adds with StepClock.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Task> PendingRequests = new List<Task>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static double _offset;
        internal static bool QuitRequested;

        /// <summary>What the game's camera shows; OnRenderImage writes into it each frame.</summary>
        public static RenderTexture Screen = new RenderTexture(160, 90, 0);

        public static bool HasQuit { get; private set; }

        /// <summary>The camera's own image handed to OnRenderImage as its source, reused each frame.</summary>
        static RenderTexture CameraImage = new RenderTexture(0, 0, 0);

        internal static float Now => (float)(Clock.Elapsed.TotalSeconds + _offset);

        /// <summary>
        /// Moves the clock forward, as if that much time had passed; web requests in flight get up
        /// to that time to finish.
        /// </summary>
        public static void StepClock(float seconds)
        {
            _offset += seconds;
            WaitForRequests(TimeSpan.FromSeconds(seconds));
        }

        static void WaitForRequests(TimeSpan limit)
        {
            Task[] pending;
            lock (PendingRequests) pending = PendingRequests.ToArray();
            Task.WaitAll(pending, limit);
        }

        /// <summary>
        /// Runs frames until the condition holds or the app quits, at most timeoutSeconds of real
        /// time; says whether the condition held.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            var until = Clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!HasQuit && Clock.Elapsed.TotalSeconds < until)
            {
                if (condition != null && condition()) return true;
                RunFrame();
            }
            return condition != null && condition();
        }

        public static void RunFrame()
        {
            if (HasQuit) return;
            if (!Screen.IsCreated()) Screen.Create();
            var frameStart = Clock.Elapsed;
            Time.time = Time.unscaledTime = Now;
            Time.frameCount++;
            var readbacks = Rendering.AsyncGPUReadback.Answers.ToArray();
            Rendering.AsyncGPUReadback.Answers.Clear();
            var behaviours = LiveBehaviours();
            foreach (var b in behaviours.OfType<MonoBehaviour>().Where(b => !b.started && Live(b)))
            {
                b.started = true;
                b.Send("Start");
            }
            foreach (var b in behaviours.Where(Live)) b.Send("Update");
            foreach (var answer in readbacks) answer();
            ResumeCoroutines(false);
            Render(behaviours);
            ResumeCoroutines(true);
            if (QuitRequested) Quit();
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            var left = TimeSpan.FromSeconds(1.0 / fps) - (Clock.Elapsed - frameStart);
            if (left > TimeSpan.Zero) Thread.Sleep(left);
        }

        /// <summary>Destroys every object and starts afresh, as a new play session would.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToArray()) Object.Destroy(go);
            Coroutines.Clear();
            Rendering.AsyncGPUReadback.Answers.Clear();
            QuitRequested = HasQuit = false;
            Screen = new RenderTexture(Screen.width, Screen.height, 0);
            Application.targetFrameRate = -1;
            SceneManagement.SceneManager.Reset();
        }

        static List<Behaviour> LiveBehaviours() =>
            Objects.ToArray().SelectMany(o => o.components.ToArray()).OfType<Behaviour>().ToList();

        static bool Live(Behaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        static void Render(List<Behaviour> behaviours)
        {
            foreach (var b in behaviours.Where(b => Live(b) && Component.FindMessage(b.GetType(), "OnRenderImage") != null))
            {
                if (CameraImage.width != Screen.width || CameraImage.height != Screen.height)
                    CameraImage = new RenderTexture(Screen.width, Screen.height, 0);
                Graphics.Blit(Screen, CameraImage);
                b.Send("OnRenderImage", CameraImage, Screen);
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in Coroutines.ToArray())
            {
                if (!c.done && c.owner && c.Ready(endOfFrame)) c.Step();
                if (c.done) Coroutines.Remove(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner is null) return;
            foreach (var c in Coroutines.Where(c => c.owner == owner).ToArray()) owner.StopCoroutine(c);
        }

        /// <summary>
        /// OnApplicationQuit, then OnDisable and OnDestroy everywhere; web requests already sent
        /// are given a moment to reach their server before the loop ends.
        /// </summary>
        static void Quit()
        {
            foreach (var b in LiveBehaviours()) b.Send("OnApplicationQuit");
            foreach (var go in Objects.ToArray()) Object.Destroy(go);
            WaitForRequests(TimeSpan.FromSeconds(2));
            PendingRequests.Clear();
            HasQuit = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done = () => true;
        public bool isDone => done();
    }

    /// <summary>A running routine with the stack of nested routines it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitingOn;
        float _resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal bool Ready(bool endOfFrame)
        {
            switch (_waitingOn)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case WaitForSeconds _: return !endOfFrame && Time.time >= _resumeAt;
                default: return !endOfFrame;
            }
        }

        internal void Step()
        {
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    done = true;
                    return;
                }
                if (done) return;
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingOn = top.Current;
                if (_waitingOn is WaitForSeconds w) _resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => EngineLoop.Now;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool isPlaying => true;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>The loop ends after this frame, once OnApplicationQuit has been sent.</summary>
        public static void Quit() => EngineLoop.QuitRequested = true;

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
    }
}
