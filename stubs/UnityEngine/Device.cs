// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Settings of the player, set by the host. Data folders are on disk under StorageRoot (created
    /// on first use); LoadLevel hands the level to the host; OpenURL is logged, not opened.
    /// </summary>
    public static class Application
    {
        /// <summary>Scene names by build index (level 0 is the first scene); settable by the host.</summary>
        public static string[] LevelNames = { "Menu", "BalloonPop", "PutThingInThing", "Paint", "MusicPanel", "TalkingTom" };
        /// <summary>Root of persistentDataPath and temporaryCachePath.</summary>
        public static string StorageRoot = Path.Combine(Path.GetTempPath(), "unity-stand-in");

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.IPhonePlayer;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get { return true; } }
        public static bool isLoadingLevel { get { return false; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The game's data folder (the engine's Assets folder); the current folder unless set.</summary>
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }

        static string Folder(string name)
        {
            string path = Path.Combine(StorageRoot, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void LoadLevel(string name)
        {
            Host.RequestLoadLevel(name);
        }

        public static void LoadLevel(int index)
        {
            Host.RequestLoadLevel(index.ToString(CultureInfo.InvariantCulture));
        }

        public static void OpenURL(string url)
        {
            Host.Log("open url " + url);
        }
    }

    /// <summary>Loads from a folder on disk: text files give a TextAsset, images a Texture2D.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        /// <summary>The Resources folder; "Resources" under Application.dataPath unless set.</summary>
        public static string Folder;

        static readonly string[] TextExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>The asset at path (no extension, '/' separated) of the type; the same object until unloaded.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string root = Folder ?? Path.Combine(Application.dataPath, "Resources");
            string key = systemTypeInstance.FullName + ":" + path;
            Object found;
            if (s_loaded.TryGetValue(key, out found) && found != null)
                return found;
            string basePath = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
            string file = null;
            bool isImage = false;
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                file = FirstExisting(basePath, TextExtensions);
            if (file == null && systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
            {
                file = FirstExisting(basePath, ImageExtensions);
                isImage = file != null;
            }
            if (file == null)
                return null;
            byte[] bytes = File.ReadAllBytes(file);
            Object asset;
            if (isImage)
            {
                var tex = new Texture2D(2, 2);
                if (!tex.LoadImage(bytes))
                    return null;
                asset = tex;
            }
            else
            {
                asset = new TextAsset(bytes);
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            s_loaded[key] = asset;
            return asset;
        }

        static string FirstExisting(string basePath, string[] extensions)
        {
            foreach (string ext in extensions)
            {
                if (File.Exists(basePath + ext))
                    return basePath + ext;
            }
            return null;
        }

        /// <summary>Forgets the asset, so the next Load reads it from disk again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            var keys = new List<string>();
            foreach (var kv in s_loaded)
            {
                if (ReferenceEquals(kv.Value, assetToUnload))
                    keys.Add(kv.Key);
            }
            foreach (string k in keys)
                s_loaded.Remove(k);
        }
    }

    /// <summary>Kept in a file ("playerprefs.txt") under Folder, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        static string s_folder;

        /// <summary>Folder of the prefs file; Application.StorageRoot unless set. Setting it reads that folder's file.</summary>
        public static string Folder
        {
            get { return s_folder; }
            set
            {
                s_folder = value;
                s_values = null;
            }
        }

        static string FilePath
        {
            get { return Path.Combine(Folder ?? Application.StorageRoot, "playerprefs.txt"); }
        }

        // One "key<TAB>value" a line, tabs, newlines and backslashes escaped.
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null)
                    return s_values;
                s_values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0)
                            s_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                }
                return s_values;
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var lines = new List<string>();
            foreach (var kv in Values)
                lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
            File.WriteAllLines(FilePath, lines, Encoding.UTF8);
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string s;
            int v;
            return Values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string s;
            return Values.TryGetValue(key, out s) ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }
    }

    /// <summary>What the device does is logged through Host.Log, not done.</summary>
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Host.Log("play movie " + path + " (" + controlMode + ", " + scalingMode + ")");
            return true;
        }

        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
        {
        }

        public static void StartActivityIndicator()
        {
            Host.Log("activity indicator start");
        }

        public static void StopActivityIndicator()
        {
            Host.Log("activity indicator stop");
        }
    }

    /// <summary>The on-screen keyboard: opening is logged; the host types with SetText.</summary>
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard s_open;

        public string text;
        public bool active;
        public bool done;

        public static bool hideInput { get; set; }
        public static bool visible { get { return s_open != null && s_open.active; } }
        /// <summary>Screen rectangle of the keyboard: the lower third of the screen while visible.</summary>
        public static Rect area { get { return visible ? new Rect(0f, 0f, Screen.width, Screen.height / 3f) : new Rect(0f, 0f, 0f, 0f); } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            Host.Log("keyboard open (" + keyboardType + ") \"" + text + "\"");
            s_open = new TouchScreenKeyboard { text = text, active = true };
            return s_open;
        }

        /// <summary>Host-feeding: the text typed on the open keyboard, and whether the user pressed done.</summary>
        public static void SetText(string text, bool done)
        {
            if (s_open == null)
                return;
            s_open.text = text;
            if (done)
            {
                s_open.done = true;
                s_open.active = false;
            }
        }
    }

    /// <summary>Layer names of the project settings: the built-in ones, more set by the host.</summary>
    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];

        static LayerMask()
        {
            s_names[0] = "Default";
            s_names[1] = "TransparentFX";
            s_names[2] = "Ignore Raycast";
            s_names[4] = "Water";
        }

        public static void SetLayerName(int layer, string name)
        {
            s_names[layer] = name;
        }

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(s_names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? s_names[layer] ?? string.Empty : string.Empty;
        }
    }

    /// <summary>A finished download: its bytes.</summary>
    public class WWW
    {
        public byte[] bytes { get; private set; } = new byte[0];
    }
}
