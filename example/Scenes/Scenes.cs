using System;
using System.Reflection;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The scenes that the app loads, built from its real components with the field values a scene
    /// would hold (blank placeholder art). Each scene is a static method named as the level, in a file
    /// of its own beside this one.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>Host.LevelLoader: builds the named level, or says that it is not built yet.</summary>
        public static void Build(string level)
        {
            MethodInfo build = typeof(Scenes).GetMethod(level, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (build == null)
                Debug.Log("Scene " + level + " is not built yet");
            else
                build.Invoke(null, null);
        }
    }
}
