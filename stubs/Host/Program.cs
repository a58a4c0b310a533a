// The host program: stands in for the game's executable and the plug-in loader's start. It boots the game
// stand-in, loads the plug-ins through the loader stand-in, then runs frames on the commands it reads.
using System;
using System.IO;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        const string Help = "commands: help | frames N | key K [K2 ...] | type TEXT | click TEXT [#N] | look | open MENU | play | quit";

        private static readonly StringBuilder s_output = new StringBuilder();
        private static TextWriter s_tee;

        // All that the host and the plug-ins printed so far.
        public static string Output { get { lock (s_output) return s_output.ToString(); } }

        public static int Main(string[] args)
        {
            Boot(args.Length > 0 ? args[0] : Path.GetDirectoryName(typeof(Program).Assembly.Location));
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                Console.Out.WriteLine("> " + line);
                if (line.Trim() == "quit") break;
                Run(line);
            }
            return 0;
        }

        // Starts the game stand-in and loads the plug-ins; returns what that printed.
        public static string Boot(string gameRoot)
        {
            return Capture(() =>
            {
                Paths.SetGameRoot(gameRoot);
                Console.WriteLine("Host: game folder " + Paths.GameRootPath);
                GameStandIn.Boot();
                Chainloader.Start();
                if (Chainloader.PluginInfos.Count == 0) Console.WriteLine("Host: found no plug-ins");
                foreach (PluginInfo info in Chainloader.PluginInfos.Values)
                    Console.WriteLine("Host: loaded plug-in " + info + " (" + info.Metadata.GUID + ")");
            });
        }

        // Runs one command line; returns what it printed.
        public static string Run(string commandLine)
        {
            return Capture(() =>
            {
                string line = commandLine.Trim();
                int sp = line.IndexOf(' ');
                string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                switch (cmd)
                {
                    case "": break;
                    case "help": Console.WriteLine(Help); break;
                    case "frames":
                        int n;
                        if (!int.TryParse(arg, out n)) { Console.WriteLine("frames: N is a number"); break; }
                        for (int i = 0; i < n; i++) EngineLoop.Frame();
                        Console.WriteLine("ran " + n + " frames");
                        break;
                    case "key":
                        string[] names = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        KeyCode[] keys = new KeyCode[names.Length];
                        string unknown = names.Length == 0 ? arg : null;
                        for (int i = 0; i < names.Length && unknown == null; i++)
                            if (!Enum.TryParse(names[i], true, out keys[i])) unknown = names[i];
                        if (unknown != null) { Console.WriteLine("key: unknown key " + unknown); break; }
                        foreach (KeyCode key in keys) Input.HostPress(key);
                        EngineLoop.Frame();
                        break;
                    case "type": GUIRecord.Type(arg); EngineLoop.Frame(); break;
                    case "click":
                        int hash = arg.LastIndexOf(" #"), nth;
                        if (hash < 0 || !int.TryParse(arg.Substring(hash + 2), out nth) || nth < 1) nth = 1;
                        else arg = arg.Substring(0, hash).TrimEnd();
                        if (arg.Length > 1 && arg[0] == '"' && arg[arg.Length - 1] == '"') arg = arg.Substring(1, arg.Length - 2);
                        GUIRecord.Click(arg, nth);
                        EngineLoop.Frame();
                        break;
                    case "look":
                        foreach (string s in GUIRecord.Labels) Console.WriteLine("label: " + s);
                        foreach (string s in GUIRecord.Buttons) Console.WriteLine("button: " + s);
                        foreach (string s in GameStandIn.VisibleMenuTexts()) Console.WriteLine("menu: " + s);
                        break;
                    case "open": GameStandIn.OpenMenu(arg); EngineLoop.Frame(); break;
                    case "play": GameStandIn.Play(); EngineLoop.Frame(); break;
                    case "quit": break;
                    default: Console.WriteLine("unknown command: " + line + "\n" + Help); break;
                }
            });
        }

        // Runs an action with standard output also copied into the host's record; returns what it printed.
        private static string Capture(Action action)
        {
            if (s_tee == null) Console.SetOut(s_tee = new Tee(Console.Out));
            int start;
            lock (s_output) start = s_output.Length;
            try { action(); }
            catch (Exception e) { Console.WriteLine("Host: error: " + e); }
            lock (s_output) return s_output.ToString(start, s_output.Length - start);
        }

        // Writes to the real standard output and to the host's record.
        private sealed class Tee : TextWriter
        {
            private readonly TextWriter m_out;
            public Tee(TextWriter output) { m_out = output; }
            public override Encoding Encoding { get { return m_out.Encoding; } }
            public override void Write(char value) { lock (s_output) s_output.Append(value); m_out.Write(value); }
            public override void Write(string value) { lock (s_output) s_output.Append(value); m_out.Write(value); }
            public override void Flush() { m_out.Flush(); }
        }
    }
}
