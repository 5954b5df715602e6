/*
 * Lets classes that are not MonoBehaviours run Unity coroutines: on first use it creates one
 * hidden host object that survives scene loads, and it starts every routine on that object.
 */
using System.Collections;
using UnityEngine;

namespace Norrorel.NetMessage
{
    public class UnityCoroutine : MonoBehaviour
    {
        private static UnityCoroutine instance;

        public static Coroutine Start(IEnumerator routine)
        {
            if (instance == null)
                init();

            return instance.StartCoroutine(routine);
        }

        /// <summary>
        /// Returns early if a host already exists, so calling it again does not create a second
        /// object.
        /// </summary>
        public static void init()
        {
            if (instance != null)
                return;

            var go = new GameObject(typeof(UnityCoroutine).Name);
            instance = go.AddComponent<UnityCoroutine>();
            DontDestroyOnLoad(instance.gameObject);
            instance.gameObject.hideFlags = HideFlags.HideInHierarchy;
        }
    }
}
