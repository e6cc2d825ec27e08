/*
 * Keeps a single scene component that owns a SpriteDatabase, publishes it as
 * SpriteDatabase.Current and loads the configured atlases into it. The component also runs in edit
 * mode. Awake and OnEnable claim the static Instance and initialize if no database exists, and
 * disabling, destroying or quitting clears both statics. CheckInitialized lets code without a
 * reference find or create the component, while Load and Unload work on single atlases chosen by
 * definition file name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Rapid.Sprites;

namespace Rapid.Unity
{
    [ExecuteInEditMode]
    [AddComponentMenu("Rapid/Managers/Sprite Collector")]
    public class SpriteCollector : MonoBehaviour
    {
        public static SpriteCollector Instance = null;

        public bool                         DebugMessages   = true;
        public bool                         ThrowExceptions = false;
        public int                          AtlasResolutionID = 0;
        public List<SpriteCameraSetting>    SpriteCameraSettings = null;
        public List<SpriteAtlas>            Atlases         = null;

        private SpriteDatabase  _spriteDatabase = null;

        /// <summary>
        /// Uses the first component found in the scene, or creates a new GameObject with one. A
        /// component added here runs Awake at once, so Initialize may run twice, but the second
        /// call reuses the database.
        /// </summary>
        public static void CheckInitialized()
        {
            if (Instance != null)
                return;

            var comps = GameObject.FindObjectsOfType(typeof(SpriteCollector));
            if (comps != null && comps.Length > 0)
                Instance = comps[0] as SpriteCollector;

            if (Instance == null)
            {
                var go  = new GameObject("[_Sprites_]");
                Instance = go.AddComponent<SpriteCollector>();
            }

            Instance.Initialize();
        }
        public static void Dispose()
        {
            Instance = null;
            SpriteDatabase.Current = null;
        }
        private static void Print(string message)
        {
            Print(message, false);
        }
        private static void Print(string message, bool warning)
        {
            // Instance must be set here; warnings print even with DebugMessages off.
            if (!Instance.DebugMessages && !warning)
                return;

            if (warning) Debug.LogWarning(message);
            else         Debug.Log(message);
        }
        void Awake()
        {
            Instance = this;

            if (_spriteDatabase != null)
                return;

            Initialize();
        }
        void OnEnable()
        {
            Instance = this;

            if (_spriteDatabase != null)
                return;

            Initialize();
        }
        /// <summary>
        /// Disabling any instance clears the statics, even when another instance had claimed them.
        /// </summary>
        void OnDisable()
        {
            _spriteDatabase = null;
            Dispose();
        }
        void OnDestroy()
        {
            _spriteDatabase = null;
            Dispose();
        }
        void OnApplicationQuit()
        {
            _spriteDatabase = null;
            Dispose();
        }
        public void Initialize()
        {
            Print("Initializing SpriteDatabase");

            // Reuses an existing database, so a repeated call refreshes settings and loads the
            // atlases again.
            _spriteDatabase = _spriteDatabase ?? new SpriteDatabase();
            SpriteDatabase.Current = _spriteDatabase;
            _spriteDatabase.ResolutionId = AtlasResolutionID;

            if (SpriteCameraSettings == null)
                SpriteCameraSettings = new List<SpriteCameraSetting>(2);

            // With no camera settings, one for Camera.main is added.
            if (SpriteCameraSettings.Count <= 0)
                SpriteCameraSettings.Add(new SpriteCameraSetting(Camera.main));

            _spriteDatabase.SetCameras(SpriteCameraSettings);

            if (Atlases == null || Atlases.Count <= 0)
            {
                if (DebugMessages) Print("No sheets to load");
                return;
            }
            // Three load paths: ThrowExceptions calls LoadAtlases directly, DebugMessages uses the
            // logged variant and prints sheet names, and otherwise TryLoadAtlases runs silently.
            // The second argument is true outside the editor.
            if (ThrowExceptions)
            {
                _spriteDatabase.LoadAtlases(Atlases, false);
            }
            else
            if (DebugMessages)
            {
                int succeeded = 0;
                int failed    = 0;
                var loadedSheets = new StringBuilder();
                var failedSheets = new StringBuilder();
                foreach (var entry in _spriteDatabase.TryLoadAtlasesLogged(Atlases, !Application.isEditor))
                {
                    // A true value marks a failed sheet; the key is the name that gets listed.
                    if (entry.Value)
                    {
                        failedSheets.AppendLine(entry.Key);
                        failed++;
                        continue;
                    }
                    loadedSheets.AppendLine(entry.Key);
                    succeeded++;
                }
                if (loadedSheets.Length > 0)
                    Print("Loaded sprite sheets [" + succeeded + "]:\n" + loadedSheets, false);

                if (failedSheets.Length > 0)
                    Print("Failed to load sheets [" + failed + "]:\n" + failedSheets, true);
            }
            else
                _spriteDatabase.TryLoadAtlases(Atlases, !Application.isEditor);
        }
        public SpriteAtlas TryFindAtlas(string sheetName)
        {
            // Linear scan matched on the definition file's name; Atlases must not be null here.
            for (int i = 0; i < Atlases.Count; i++)
            {
                var sheet = Atlases[i];
                if (sheet.DefinitionFile.name == sheetName)
                    return sheet;
            }
            return null;
        }
        public bool Load(string sheetName)
        {
            var sheet = TryFindAtlas(sheetName);
            // True only when the atlas is found and LoadAtlas returns more than zero.
            return sheet != null && _spriteDatabase.LoadAtlas(sheet) > 0;
        }
        public void Unload(string sheetName)
        {
            var sheet = TryFindAtlas(sheetName);
            // An unknown name passes null on to UnloadAtlas.
            _spriteDatabase.UnloadAtlas(sheet);
        }
    }
}
