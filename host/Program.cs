// The host's entry point: reads one command a line from standard input until end of input, quit or
// Application.Quit. The optional argument is the PlayerPrefs file.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var app = new App(args.Length > 0 ? args[0] : "PlayerPrefs.prefs");
            string line;
            while (!app.Quit && (line = Console.ReadLine()) != null) app.Do(line);
            // Unity's player writes the preferences when it quits.
            PlayerPrefs.Save();
            return 0;
        }
    }
}
