// Stand-in for the Unity engine's player loop, time, input and physics queries.
// Engine, Time.frameCount, LateUpdate and the Press methods are the host's part: what the engine
// itself would do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public class Coroutine
    {
        readonly IEnumerator _routine;
        float _resumeAt;
        int _lastFrame = -1;
        internal bool Stopped;

        internal Coroutine(IEnumerator routine) => _routine = routine;

        // null waits a frame, WaitForSeconds waits that long; anything else also waits a frame.
        internal void Resume()
        {
            if (Stopped || Time.time < _resumeAt || _lastFrame == Time.frameCount) return;
            _lastFrame = Time.frameCount;
            if (!_routine.MoveNext()) Stopped = true;
            else if (_routine.Current is WaitForSeconds wait) _resumeAt = Time.time + wait._seconds;
        }
    }

    /// <summary>
    /// The frame loop. Each frame moves Time.time on by Step, then calls Start (once) and Update on
    /// live behaviours, resumes their coroutines, and calls FixedUpdate, then LateUpdate.
    /// </summary>
    public static class Engine
    {
        public const float Step = 0.05f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        public static void Frame()
        {
            Time.frameCount++;
            Time.time += Step;
            foreach (var b in Live.ToArray())
            {
                if (b && !b._started)
                {
                    b._started = true;
                    Send(b, "Start");
                }
                if (b) Send(b, "Update");
            }
            foreach (var b in Live.ToArray())
            {
                foreach (var c in b._coroutines.ToArray())
                    if (b) c.Resume();
                b._coroutines.RemoveAll(c => c.Stopped);
            }
            foreach (var message in new[] { "FixedUpdate", "LateUpdate" })
                foreach (var b in Live.ToArray())
                    if (b) Send(b, message);
        }

        /// <summary>Lets this much game time pass.</summary>
        public static void Run(float seconds)
        {
            for (float end = Time.time + seconds - Step / 2; Time.time < end;) Frame();
        }

        /// <summary>Destroys everything, for a new world.</summary>
        public static void Reset()
        {
            foreach (var o in Objects.ToArray()) Object.Destroy(o);
            // frameCount goes on, so a key pressed in an old world is never down in a new one.
            Time.time = 0f;
        }

        // Calls a message method, private or not, declared on the class or a base class.
        internal static void Send(MonoBehaviour b, string message)
        {
            for (var t = b.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m == null) continue;
                try
                {
                    m.Invoke(b, null);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
        }
    }

    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> s_pressed = new Dictionary<KeyCode, int>();

        /// <summary>The host's part: the key is down for the next frame only.</summary>
        public static void Press(KeyCode key) => s_pressed[key] = Time.frameCount + 1;

        public static bool GetKeyDown(KeyCode key) => s_pressed.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }

    /// <summary>The stand-in world has no colliders, so nothing is ever hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask) => false;
    }

    /// <summary>The stand-in world has no layers.</summary>
    public static class LayerMask
    {
        public static int GetMask(params string[] layerNames) => 0;
    }
}
