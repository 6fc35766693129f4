// Stand-in for the game (RoR2): the developer console and its commands ([ConCommand] methods, their arguments and flags).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace RoR2
{
    [Flags] public enum ConVarFlags { None = 0, ExecuteOnServer = 1, SenderMustBeServer = 2, Cheat = 4, Engine = 8, Archive = 16 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName, helpText = "";
        public ConVarFlags flags;
    }

    public class ConCommandException : Exception { public ConCommandException(string message) : base(message) { } }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;
        public string commandName;
        public int Count => userArgs.Count;
        public string this[int i] => userArgs[i];
        public void CheckArgumentCount(int count) { if (Count < count) throw new ConCommandException($"{count} argument(s) required, {Count} argument(s) provided."); }
        public string GetArgString(int index) { CheckArgumentCount(index + 1); return userArgs[index]; }
        public float GetArgFloat(int index)
        {
            if (!float.TryParse(GetArgString(index), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f))
                throw new ConCommandException($"Argument {index} must be a number.");
            return f;
        }
    }

    public class Console
    {
        private class Command { public ConCommandAttribute attribute; public Action<ConCommandArgs> action; }
        private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        public static Console instance { get; } = new Console();
        public static IEnumerable<ConCommandAttribute> allCommands { get { foreach (var c in commands.Values) yield return c.attribute; } }

        internal static void RegisterCommands(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (var attribute in method.GetCustomAttributes<ConCommandAttribute>())
                        commands[attribute.commandName] = new Command
                        {
                            attribute = attribute,
                            action = (Action<ConCommandArgs>)Delegate.CreateDelegate(typeof(Action<ConCommandArgs>), method)
                        };
        }

        // Runs each ';'-separated command line; the sender is a local player on this machine, which is the server.
        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            // recordSubmit is ignored here; in the game it adds the submitted line to the console
            // history.
            foreach (var line in cmd.Split(';'))
            {
                var words = Split(line);
                if (words.Count == 0) continue;
                var name = words[0]; words.RemoveAt(0);
                if (!commands.TryGetValue(name, out var c)) { Debug.Log($"\"{name}\" is not a recognized ConCommand or ConVar."); continue; }
                if ((c.attribute.flags & ConVarFlags.SenderMustBeServer) != 0 && sender && !sender.isLocalPlayer) continue;
                // Every command runs at once on this machine, and only SenderMustBeServer is
                // checked; in the game a client sends ExecuteOnServer commands to the server, and
                // Cheat commands are refused unless cheats are on.
                try { c.action(new ConCommandArgs { sender = sender, commandName = name, userArgs = words }); }
                catch (ConCommandException e) { Debug.Log($"Command \"{name}\" failed: {e.Message}"); }
            }
        }

        private static List<string> Split(string line)
        {
            var words = new List<string>(); var sb = new StringBuilder(); bool quoted = false;
            foreach (var ch in line)
            {
                if (ch == '"') { quoted = !quoted; continue; }
                if (char.IsWhiteSpace(ch) && !quoted) { if (sb.Length > 0) { words.Add(sb.ToString()); sb.Clear(); } continue; }
                sb.Append(ch);
            }
            if (sb.Length > 0) words.Add(sb.ToString());
            return words;
        }
    }
}
