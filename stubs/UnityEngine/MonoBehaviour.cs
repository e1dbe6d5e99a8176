// Stand-in of the Unity engine: not Unity. GameObject, MonoBehaviour and the frame loop
// (EngineHost) that the example and the tests drive in the engine's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) { this.name = name; }

        public void SetActive(bool value) { activeSelf = value; }

        /// <summary>
        /// No Awake or OnEnable is called here, unlike Unity, which calls Awake on the new
        /// component before AddComponent returns.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            EngineHost.Add(component);
            return component;
        }
    }

    public class MonoBehaviour
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Returns nothing here, unlike Unity, whose StartCoroutine returns a Coroutine that
        /// StopCoroutine can end.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) { EngineHost.Start(routine); }

        /// <summary>
        /// Empty in this stub, unlike Unity, which keeps the object alive through scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(GameObject target) { }

        /// <summary>
        /// Finds components on inactive objects too, unlike Unity's FindObjectOfType, which skips
        /// them.
        /// </summary>
        public static T FindObjectOfType<T>() where T : MonoBehaviour { return EngineHost.Find<T>(); }
    }

    /// <summary>The host's loop: Start() of new components, then each frame Update() and the coroutines.</summary>
    public static class EngineHost
    {
        public const float FrameSeconds = 0.05f;
        const int RealFrameMilliseconds = 5;

        static readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> notStarted = new List<MonoBehaviour>();
        static List<Routine> routines = new List<Routine>();

        /// <summary>A coroutine: its nested IEnumerators, innermost on top, and what it waits for.</summary>
        class Routine
        {
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Func<bool> ready;
        }

        internal static void Add(MonoBehaviour component)
        {
            components.Add(component);
            notStarted.Add(component);
        }

        internal static T Find<T>() where T : MonoBehaviour
        {
            foreach (MonoBehaviour component in components)
            { if (component is T found) return found; }
            return null;
        }

        internal static void Start(IEnumerator routine)
        {
            Routine started = new Routine();
            started.stack.Push(routine);
            if (Step(started)) routines.Add(started);
        }

        /// <summary>Runs the routine up to its next wait; false once it has ended.</summary>
        static bool Step(Routine routine)
        {
            if (routine.ready != null && !routine.ready()) return true;
            routine.ready = null;
            Stack<IEnumerator> stack = routine.stack;
            while (stack.Count > 0)
            {
                bool moved;
                try { moved = stack.Peek().MoveNext(); }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return false;
                }
                if (!moved) { stack.Pop(); continue; }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is WaitForSeconds wait)
                {
                    float until = Time.time + wait.seconds;
                    routine.ready = () => Time.time >= until;
                }
                else if (current is AsyncOperation operation)
                { routine.ready = () => operation.isDone; }
                return true;
            }
            return false;
        }

        public static void Frame()
        {
            Time.time += FrameSeconds;
            foreach (MonoBehaviour component in notStarted.ToArray())
            {
                notStarted.Remove(component);
                Call(component, "Start");
            }
            // Update runs whatever activeSelf says, unlike Unity, which skips components on
            // inactive objects.
            foreach (MonoBehaviour component in components.ToArray())
            { Call(component, "Update"); }
            List<Routine> running = routines;
            routines = new List<Routine>();
            foreach (Routine routine in running)
            { if (Step(routine)) routines.Add(routine); }
        }

        static void Call(MonoBehaviour component, string message)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(component, null);
        }

        /// <summary>Runs frames, paced at ten times real speed, until done() or maxSeconds of game time; returns done().</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            while (!done() && Time.time < end)
            {
                Frame();
                Thread.Sleep(RealFrameMilliseconds);
            }
            return done();
        }

        public static void RunFor(float seconds) { RunUntil(() => false, seconds); }

        /// <summary>Unloads everything: no components and no coroutines are left.</summary>
        public static void Reset()
        {
            components.Clear();
            notStarted.Clear();
            routines.Clear();
        }
    }
}
