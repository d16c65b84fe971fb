// The host: loads the game's main scene (or, with "runner", the platform-runner scene) and plays
// it from commands read on standard input, one a line; the end of input quits.
using System;
using System.IO;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataPath = Environment.GetEnvironmentVariable("LOOPER_DATA");
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
            }
            Directory.CreateDirectory(dataPath);

            if (args.Length > 0 && args[0] == "runner")
            {
                RunnerScene.Load(dataPath);
            }
            else
            {
                MainScene.Load(dataPath);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Host.Execute(line))
                {
                    return;
                }
            }
            Engine.Quit();
        }
    }
}
