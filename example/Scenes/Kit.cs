using System.Collections.Generic;
using Rapid.Unity;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// What a scene file holds, made by hand: objects, cameras, colliders, texts, sounds and blank art.
    /// </summary>
    public static class Kit
    {
        /// <summary>Sets a saved field as a scene file does, private ones included.</summary>
        public static void Set(object target, string field, object value)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new System.ArgumentException(target.GetType().Name + " has no field " + field);
        }

        /// <summary>A scene object at a local position under parent (or at the root).</summary>
        public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.parent = parent;
                go.layer = parent.gameObject.layer;
            }
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        /// <summary>
        /// The scene's ResourceCollector with a pool of each prefab (the pool's prefab is a saved private
        /// field, set as the scene file sets it); a PoolReference finds its pool by the prefab's name.
        /// A scene holds one collector: a later call while the scene builds adds its pools to it.
        /// </summary>
        public static ResourceCollector ScenePools(params GameObject[] prefabs)
        {
            GameObject found = GameObject.Find("[Resources]");
            ResourceCollector collector = found != null ? found.GetComponent<ResourceCollector>() : null;
            if (collector == null)
            {
                collector = Obj("[Resources]").AddComponent<ResourceCollector>();
                collector.Pools = new List<Pool>();
                collector.Animations = new List<AnimationClip>();
                collector.AudioClips = new List<AudioClip>();
                collector.Materials = new List<Material>();
                collector.PhysicMaterials = new List<PhysicMaterialExtended>();
                collector.ProjectileLookup = new ProjectileLookup { Ids = new List<string>(), Codes = new List<int>() };
            }
            foreach (GameObject prefab in prefabs)
            {
                var pool = new Pool();
                Set(pool, "_prefab", prefab);
                collector.Pools.Add(pool);
            }
            return collector;
        }

        /// <summary>An orthographic camera looking down +z at the layers of mask.</summary>
        public static Camera OrthoCamera(string name, float size, int mask = -1, float depth = 0f, bool main = true)
        {
            GameObject go = Obj(name, null, 0f, 0f, -10f);
            if (main)
                go.tag = "MainCamera";
            Camera cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = size;
            cam.cullingMask = mask;
            cam.depth = depth;
            return cam;
        }

        /// <summary>A box collider of width by height (world units): what a tap hits.</summary>
        public static BoxCollider Box(GameObject go, float width, float height)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(width, height, 0.2f);
            return box;
        }

        /// <summary>A text with its renderer.</summary>
        public static TextMesh Text(GameObject go, string text)
        {
            go.AddComponent<MeshRenderer>();
            TextMesh mesh = go.AddComponent<TextMesh>();
            mesh.text = text;
            return mesh;
        }

        /// <summary>A blank (white) placeholder texture.</summary>
        public static Texture2D Blank(int width, int height, string name = "blank")
        {
            var texture = new Texture2D(width, height);
            texture.name = name;
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(255, 255, 255, 255);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>A Unity sprite of blank art, width by height world units, on a SpriteRenderer.</summary>
        public static SpriteRenderer Art(GameObject go, float width, float height)
        {
            SpriteRenderer art = go.AddComponent<SpriteRenderer>();
            int w = System.Math.Max(1, (int)(width * 10f)), h = System.Math.Max(1, (int)(height * 10f));
            art.sprite = Sprite.Create(Blank(w, h), new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 10f);
            return art;
        }

        /// <summary>A sound clip of the given length (a blank clip: the stand-in logs its plays).</summary>
        public static AudioClip Clip(string name, float seconds = 1f)
        {
            return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false, false);
        }

        /// <summary>An audio source holding a blank clip.</summary>
        public static AudioSource Sound(GameObject go, string clip, float seconds = 1f)
        {
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = Clip(clip, seconds);
            return source;
        }

        /// <summary>"BackButton" of a game scene at height y: BackButtonScript puts it at the right edge, a tap loads level 0.</summary>
        public static GameObject BackButton(float y)
        {
            GameObject back = Obj("BackButton", null, 0f, y, -1f);
            Art(back, 1.5f, 1.5f);
            Box(back, 1.5f, 1.5f);
            Sound(back, "ButtonClick", 0.3f);
            back.AddComponent<BackButtonScript>();
            return back;
        }

        /// <summary>A named sprite of blank art, width by height world units, for the sprites that scripts swap in.</summary>
        public static Sprite BlankSprite(string name, float width, float height)
        {
            int w = System.Math.Max(1, (int)(width * 10f)), h = System.Math.Max(1, (int)(height * 10f));
            Sprite sprite = Sprite.Create(Blank(w, h, name), new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 10f);
            sprite.name = name;
            return sprite;
        }
    }
}
