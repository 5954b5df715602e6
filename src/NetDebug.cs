/*
 * Passes network log messages straight to Unity's Debug.Log.
 */
using UnityEngine;

namespace Norrorel.NetMessage
{
    public static class NetDebug
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
