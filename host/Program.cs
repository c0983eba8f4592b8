// The start of the game: loads the first scene and runs the frame loop; each line of standard input
// is a host line (press, click, set, wait, screen) or is typed into the game's console, the screen
// goes to standard output and the log to standard error.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Game.Setup();
            Game.Load(args.Length > 0 ? args[0] : Game.Intro);
            // Let the scene settle (loading, intro texts) before the first line.
            Game.Step(180);
            string line;
            while (!StubHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                Game.Enter(line);
            }
            Game.Quit();
            return 0;
        }
    }
}
