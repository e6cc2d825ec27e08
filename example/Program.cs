using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: does the host's part and no more. Unity loads scene "Menu" (level 0) first; the
    /// scenes are not written, so Scenes builds each one from the app's real components. Reads input
    /// lines from standard input and prints the log.
    /// </summary>
    public static class Program
    {
        /// <summary>Host (and port) of the movie server: a setting, this machine by default.</summary>
        public static string Server = Environment.GetEnvironmentVariable("MOVIE_SERVER") ?? "127.0.0.1:8000";

        public static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server")
                    Server = args[i + 1];
                else if (args[i] == "--data")
                    Application.StorageRoot = args[i + 1];
            }
            Setup();
            Console.WriteLine("Commands: tap <object|x y>, drag <object|x y> <dx> <dy>, wait <seconds>, show, quit");
            string line;
            while ((line = Console.ReadLine()) != null && Run(line))
            {
            }
            Host.SendToAll("OnApplicationQuit");
        }

        /// <summary>Screen, data folders and the level loader; then level 0 loads and its first frame runs.</summary>
        public static void Setup()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Screen.width = 1024;
            Screen.height = 768;
            Resources.Folder = Path.Combine(RepositoryFolder(), "ZalteVio", "Resources");
            PlayerPrefs.Folder = Application.persistentDataPath;
            Host.LevelLoader = Scenes.Build;
            Host.LoadLevel("Menu");
            Host.Frame();
        }

        static string RepositoryFolder([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            string dir = AppContext.BaseDirectory;
            while (dir != null && !Directory.Exists(Path.Combine(dir, "ZalteVio")))
                dir = Path.GetDirectoryName(dir);
            // Built elsewhere (another artifacts path): the repository this file was compiled from.
            if (dir == null && File.Exists(source))
                dir = Path.GetDirectoryName(Path.GetDirectoryName(source));
            return dir ?? Directory.GetCurrentDirectory();
        }

        /// <summary>Runs one input line; false ends the program.</summary>
        public static bool Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            try
            {
                switch (words[0])
                {
                    case "tap":
                        Pointer.Drag(Pointer.Target(words, 1, words.Length), Vector2.zero);
                        break;
                    case "drag":
                        int n = words.Length;
                        Pointer.Drag(Pointer.Target(words, 1, n - 2), new Vector2(Number(words[n - 2]), Number(words[n - 1])));
                        break;
                    case "wait":
                        Wait(Number(words[1]));
                        break;
                    case "show":
                        Show.Print();
                        break;
                    case "quit":
                        return false;
                    default:
                        Console.WriteLine("Unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                Console.WriteLine("Can't run '" + line + "': " + e.Message);
            }
            return true;
        }

        public static void Wait(float seconds)
        {
            for (float t = 0f; t < seconds; t += 1f / 60f)
                Host.Frame();
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
