// Stand-in for the Unity engine, the host program: only the members this plug-in calls.
// Debug writes each line to standard output.
namespace UnityEngine
{
    using System;

    public class Object { }

    public class MonoBehaviour : Object { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
    }
}
