/*
 * Routes plugin log messages to Unity's Debug.Log, so they appear in Unity's log.
 */
using UnityEngine;

namespace Plugins
{
    public static class IOSLogger
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
