using System;
using System.Text;
using UnityEngine;
using ZalteVio.ToddlerGarage;

namespace Example
{
    /// <summary>`show`: the active objects with their texts, the plainest stand-in for a look at the screen.</summary>
    public static class Show
    {
        /// <summary>The paint canvas (its tiles' parent), shown as a count of tiles and painted pixels.</summary>
        static Transform _canvas;

        public static void Print()
        {
            var text = new StringBuilder("Screen (" + Host.LoadedLevelName + "):\n");
            var paint = (ToddlerPaint)UnityEngine.Object.FindObjectOfType(typeof(ToddlerPaint));
            _canvas = paint != null ? paint.CanvasMin : null;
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
            if (t == _canvas)
            {
                // A host-side read of the shown tiles' textures: pixels that are not transparent.
                int tiles = 0, painted = 0;
                foreach (Transform tile in t)
                {
                    Renderer r = tile.GetComponent<Renderer>();
                    Texture2D texture = r != null && tile.gameObject.activeInHierarchy ? r.sharedMaterial.mainTexture as Texture2D : null;
                    if (texture == null)
                        continue;
                    tiles++;
                    foreach (Color32 c in texture.GetPixels32())
                        painted += c.a > 0 ? 1 : 0;
                }
                text.Append(" (").Append(tiles).Append(" tiles, ").Append(painted).Append(" pixels painted)\n");
                return;
            }
            text.Append('\n');
            foreach (Transform child in t)
                Append(text, child, depth + 1);
        }
    }
}
