// Stand-in for the Unity engine, which can't run here: only the members that the library, its
// example and tests call. The engine's frame is MonoBehaviour.RunFrame(), which the caller runs.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideInHierarchy = 1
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
        private static readonly List<IEnumerator> running = new List<IEnumerator>();

        public GameObject gameObject { get; internal set; }

        // Runs the routine up to its first yield; RunFrame moves it on from there.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                running.Add(routine);
            }
            return new Coroutine();
        }

        public static void RunFrame()
        {
            foreach (IEnumerator routine in running.ToArray())
            {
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
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }
}
