// Stand-in for the Unity engine, with only the members that are called.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideInHierarchy
    }

    public class Object
    {
        public HideFlags hideFlags { get; set; }

        public static void DontDestroyOnLoad(Object target)
        {
            // There are no scenes to load.
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// The name is dropped; Unity gives it to the object.
        /// </summary>
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            return component;
        }
    }

    public class Coroutine
    {
    }

    public class MonoBehaviour : Object
    {
        private static List<IEnumerator> running = new List<IEnumerator>();

        public GameObject gameObject { get; internal set; }

        // Runs up to the first yield; each frame moves it on.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                running.Add(routine);
            }
            return new Coroutine();
        }

        // The caller runs each frame.
        public static void RunFrame()
        {
            foreach (IEnumerator routine in running.ToArray())
            {
                // Each call moves every routine one step and ignores what it yields; Unity instead
                // honours yielded instructions such as WaitForSeconds before resuming.
                if (!routine.MoveNext())
                {
                    running.Remove(routine);
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            System.Console.Error.WriteLine(message);
        }
    }

    public static class Time
    {
        private static Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }
}
