using System;
using System.Text;
using UnityEngine;

namespace Example
{
    /// <summary>`show`: the active objects with their texts, the plainest stand-in for a look at the screen.</summary>
    public static class Show
    {
        public static void Print()
        {
            var text = new StringBuilder("Screen (" + Host.LoadedLevelName + "):\n");
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
            {
                var go = (GameObject)o;
                if (go.transform.parent == null)
                    Append(text, go.transform, 1);
            }
            Console.Write(text.ToString());
        }

        static void Append(StringBuilder text, Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            text.Append(' ', depth * 2).Append(t.name);
            TextMesh mesh = t.GetComponent<TextMesh>();
            if (mesh != null && !string.IsNullOrEmpty(mesh.text))
                text.Append(" \"").Append(mesh.text.Replace("\n", "\\n")).Append('"');
            text.Append('\n');
            foreach (Transform child in t)
                Append(text, child, depth + 1);
        }
    }
}
