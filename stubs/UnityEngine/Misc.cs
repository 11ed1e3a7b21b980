// Stand-in for the Unity engine: math, random, system info, scenes, events, and the namespaces the
// scripts import.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    public static class Random
    {
        static readonly System.Random Source = new System.Random();
        /// <summary>
        /// System.Random.Next throws when minInclusive is greater than maxExclusive, while Unity's
        /// Random.Range does not throw for that case.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed to true here, while Unity reports it per graphics API, giving false under OpenGL.
        /// </summary>
        public static bool graphicsUVStartsAtTop => true;
        /// <summary>
        /// Fixed here, while Unity reports the limit of the graphics device it runs on.
        /// </summary>
        public static int maxTextureSize => 16384;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>A scene is its name only; it has no content.</summary>
    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        static readonly List<string> Loaded = new List<string> { "Core" };
        static string _active = "Core";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = _active };

        public static Scene GetSceneByName(string name) => Loaded.Contains(name) ? new Scene { name = name } : default;

        public static bool SetActiveScene(Scene scene)
        {
            if (!Loaded.Contains(scene.name)) return false;
            _active = scene.name;
            return true;
        }

        /// <summary>
        /// Loads at once and raises sceneLoaded before returning, whereas Unity's LoadScene loads
        /// the scene in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                Loaded.Clear();
                _active = sceneName;
            }
            Loaded.Add(sceneName);
            sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            Loaded.Clear();
            Loaded.Add(_active = "Core");
        }
    }
}

namespace Unity.Mathematics
{
    public struct int2
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
    }
}

namespace Unity.Profiling
{
    /// <summary>Placeholder: the scripts import this namespace without using it.</summary>
    public struct ProfilerMarker { }
}

namespace TMPro
{
    /// <summary>Placeholder: the scripts import this namespace without using it.</summary>
    public class TMP_Text { }
}
