// Stand-in for the Unity engine (not the engine): the frame loop that the host program drives,
// the game clock, touch input, PlayerPrefs and Application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What the engine's player loop does, run by the host one frame at a time.
    /// </summary>
    public static class Host
    {
        public const float FrameTime = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int frameCount;

        /// <summary>
        /// Set by Application.Quit: the host ends its loop.
        /// </summary>
        public static bool Quitting { get; internal set; }

        /// <summary>
        /// Runs one frame of game time with the given touches: Start, FixedUpdate, physics, Update,
        /// coroutines, then pending Destroy calls.
        /// </summary>
        public static void Frame(params Touch[] touches)
        {
            frameCount++;
            Time.time = frameCount * FrameTime;
            Input.touches = touches;
            foreach (var script in Scripts().Where(s => !s.started))
            {
                script.started = true;
                Send(script, "Start");
            }
            foreach (var script in Scripts().Where(s => s.started))
            {
                Send(script, "FixedUpdate");
            }
            Physics.Simulate(FrameTime);
            foreach (var script in Scripts().Where(s => s.started))
            {
                Send(script, "Update");
            }
            foreach (var coroutine in coroutines.ToArray())
            {
                coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var obj in destroyQueue.ToArray())
            {
                DestroyNow(obj);
            }
            destroyQueue.Clear();
        }

        /// <summary>
        /// Destroys every object, so the next scene starts clean.
        /// </summary>
        public static void Unload()
        {
            foreach (var obj in objects.Where(o => o.transform.parent == null).ToArray())
            {
                DestroyNow(obj);
            }
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Input.touches = new Touch[0];
            Quitting = false;
        }

        static MonoBehaviour[] Scripts()
        {
            return objects.SelectMany(o => o.components).OfType<MonoBehaviour>().Where(s => s.isActiveAndEnabled).ToArray();
        }

        static void DestroyNow(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                if (gameObject.activeInHierarchy)
                {
                    SetActiveTree(gameObject, false);
                }
                gameObject.transform.SetParent(null);
                MarkDestroyed(gameObject);
            }
            else if (obj is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
        }

        static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            objects.Remove(gameObject);
            foreach (var component in gameObject.components)
            {
                component.destroyed = true;
            }
            foreach (var child in gameObject.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        /// <summary>
        /// Sends Awake (once) and OnEnable, or OnDisable, through an object and its active children;
        /// an object that stops being active loses its coroutines.
        /// </summary>
        internal static void SetActiveTree(GameObject gameObject, bool active)
        {
            foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (active)
                {
                    Wake(script);
                }
                else
                {
                    if (script.awoken && script.enabled)
                    {
                        Send(script, "OnDisable");
                    }
                    coroutines.ForEach(c => c.done |= c.owner == script);
                }
            }
            foreach (var child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    SetActiveTree(child.gameObject, active);
                }
            }
        }

        internal static void Wake(MonoBehaviour script)
        {
            if (!script.awoken)
            {
                script.awoken = true;
                Send(script, "Awake");
            }
            if (script.isActiveAndEnabled)
            {
                Send(script, "OnEnable");
            }
        }

        /// <summary>
        /// Calls a message method by name, public or private, logging what it throws as Unity does.
        /// </summary>
        internal static void Send(MonoBehaviour script, string message, params object[] args)
        {
            var key = (script.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                messages[key] = method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try
            {
                method?.Invoke(script, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static void SendToObject(GameObject gameObject, string message, object arg)
        {
            foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                Send(script, message, arg);
            }
        }
    }

    /// <summary>
    /// The game clock: every frame is FrameTime long, whatever the machine's speed.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get { return Host.FrameTime; } }
        public static float realtimeSinceStartup { get { return time; } }
    }

    public static class Input
    {
        public static Touch[] touches { get; internal set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Moved, Ended, Canceled }

    public static class Application
    {
        public static void Quit() { Host.Quitting = true; }
    }

    /// <summary>
    /// Kept as key=value lines in the file that PLAYERPREFS_FILE names, or ~/.dicesuite-prefs.
    /// </summary>
    public static class PlayerPrefs
    {
        static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dicesuite-prefs");
            }
        }

        static Dictionary<string, int> Load()
        {
            return File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                : new Dictionary<string, int>();
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Load().TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(FilePath, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }
}
