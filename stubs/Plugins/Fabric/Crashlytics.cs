// Stand-in for Fabric Crashlytics: keeps the keys, user and log lines in memory; Crash throws.
using System;
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();
        private const int MaxLogLines = 500;
        public static readonly List<string> LogLines = new List<string>();

        public static void SetKeyValue(string key, string value) { Keys[key] = value; }
        /// <summary>Keeps the latest lines only, as the reporter's rolling log does.</summary>
        public static void Log(string message)
        {
            if (LogLines.Count >= MaxLogLines) LogLines.RemoveAt(0);
            LogLines.Add(message);
        }
        public static void SetUserIdentifier(string identifier) { }
        public static void SetUserName(string name) { }

        /// <summary>A deliberate crash for testing the reporter.</summary>
        public static void Crash() { throw new InvalidOperationException("Crashlytics test crash"); }
    }
}
