/*
 * Stand-in for the parts of the Unity engine that src/ uses: logging, the application's and the
 * screen's plain values, and the AOT callback marker. Nothing here is Unity's own code.
 */
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }

        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogError(object message) { Console.Error.WriteLine(message); }

        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    public static class Application
    {
        private static string dataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn", "persistentData");

        /// <summary>The stand-in is a device, not the editor; a test may set it.</summary>
        public static bool isEditor { get; set; }

        /// <summary>A folder of this machine, made on first use.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    /// <summary>A parameterless Java runnable.</summary>
    public delegate void AndroidJavaRunnable();
}

namespace AOT
{
    /// <summary>Marks a method that native code calls back; a marker and nothing more.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
