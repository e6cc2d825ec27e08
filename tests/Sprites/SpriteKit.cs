using System;
using System.Collections.Generic;
using System.IO;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Example;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Sprite data made by the tests: atlas definitions written into a Resources folder (XML and the
    /// binary layout SpriteSheet.ReadBytes / SpriteTileSheet.ReadBytes read), blank textures, and a
    /// scene with a camera and a SpriteCollector as a level would hold them.
    ///
    /// The sheet "heroes" is 256x128 pixels: frames hero0..hero2 (64x64 each, centred offsets) and
    /// coin (bottom-anchored offsets); animations hero.walk (3 frames of 0.125 s, endless Cycle) and
    /// hero.jump (hero2 0.125 s, hero0 0.25 s, once, then hero.walk); sprites "hero" (walk, jump) and
    /// "coin" (static frame). At 32 pixels per unit the texture is 8x4 units, a hero frame 2x2.
    /// </summary>
    static class SpriteKit
    {
        public const string SheetXml =
            "<SpriteSheet Name=\"ignored\">" +
            "<Frames>" +
            "<Frame Id=\"hero0\" Flags=\"IsSolid\" Uvs=\"0 0 0.25 0.5\" Offset=\"-0.5 -0.5 0.5 0.5\"/>" +
            "<Frame Id=\"hero1\" Flags=\"IsSolid\" Uvs=\"0.25 0 0.25 0.5\" Offset=\"-0.5 -0.5 0.5 0.5\"/>" +
            "<Frame Id=\"hero2\" Flags=\"IsSolid\" Uvs=\"0.5 0 0.25 0.5\" Offset=\"-0.5 -0.5 0.5 0.5\"/>" +
            "<Frame Id=\"coin\" Flags=\"IsTransparentUnknown\" Uvs=\"0.75 0.5 0.25 0.5\" Offset=\"-0.5 0 0.5 1\"/>" +
            "</Frames>" +
            "<Animations>" +
            "<Animation ResourceId=\"hero.walk\" Name=\"walk\" LoopCycles=\"-1\" LoopType=\"Cycle\">" +
            "<Frame Frame=\"hero0\" Time=\"0.125\"/><Frame Frame=\"hero1\" Time=\"0.125\"/><Frame Frame=\"hero2\" Time=\"0.125\"/>" +
            "</Animation>" +
            "<Animation ResourceId=\"hero.jump\" Name=\"jump\" LoopCycles=\"0\" LoopType=\"None\" Next=\"hero.walk\">" +
            "<Frame Frame=\"hero2\" Time=\"0.125\"/><Frame Frame=\"hero0\" Time=\"0.25\"/>" +
            "</Animation>" +
            "</Animations>" +
            "<Sprites>" +
            "<Sprite Name=\"hero\"><Animation Name=\"walk\"/><Animation Name=\"jump\"/></Sprite>" +
            "<Sprite Frame=\"coin\"/>" +
            "</Sprites>" +
            "</SpriteSheet>";

        /// <summary>Tile sheet: 32 pixel tiles with 1 pixel padding, groups SolidGround (A, B) and SolidWall, one special frame and two sprites.</summary>
        public const string TileXml =
            "<TileSheet TileSize=\"32\" Padding=\"1\">" +
            "<Tiles Count=\"2\">" +
            "<Solid>" +
            "<Ground><A Position=\"0 0\" Solid=\"true\"/><B Position=\"1 0\" Solid=\"false\"/></Ground>" +
            "<Wall Position=\"2 1\" Solid=\"true\"/>" +
            "</Solid>" +
            "</Tiles>" +
            "<Frames><Frame Id=\"flag\" Flags=\"0\" Uvs=\"0.5 0.5 0.25 0.5\" Offset=\"-0.5 -0.5 0.5 0.5\"/></Frames>" +
            "<Sprites><Sprite Frame=\"flag\"/><Sprite Name=\"wall\" Frame=\"SolidWall\"/></Sprites>" +
            "</TileSheet>";

        static readonly string[] FrameIds = { "hero0", "hero1", "hero2", "coin" };
        static readonly Rect[] FrameUvs = { new Rect(0, 0, 0.25f, 0.5f), new Rect(0.25f, 0, 0.25f, 0.5f), new Rect(0.5f, 0, 0.25f, 0.5f), new Rect(0.75f, 0.5f, 0.25f, 0.5f) };

        /// <summary>The "heroes" sheet in SpriteSheet.ReadBytes' layout (no texture inside).</summary>
        public static byte[] SheetBytes(string name)
        {
            return Write(w =>
            {
                w.Write(name);
                w.Write(false);
                w.Write(FrameIds.Length);
                for (int i = 0; i < FrameIds.Length; i++)
                    WriteFrame(w, FrameIds[i], (byte)(i < 3 ? 1 : 2), FrameUvs[i], i < 3 ? -0.5f : 0f);
                w.Write(2);
                WriteAnim(w, "hero.walk", "walk", -1, LoopMode.Cycle, new[] { 0, 1, 2 }, new[] { 0.125f, 0.125f, 0.125f }, -1);
                WriteAnim(w, "hero.jump", "jump", 0, LoopMode.None, new[] { 2, 0 }, new[] { 0.125f, 0.25f }, 0);
                w.Write(2);
                w.Write("hero"); w.Write(0); w.Write(2); w.Write(0); w.Write(1);
                w.Write("coin"); w.Write(3); w.Write(0);
            });
        }

        /// <summary>The tile sheet in SpriteTileSheet.ReadBytes' layout: sprite frame "flag" at 0, tiles from 1.</summary>
        public static byte[] TileBytes(string name)
        {
            return Write(w =>
            {
                w.Write(name);
                w.Write(32); w.Write(1); w.Write(1); w.Write(3); w.Write(2); w.Write(1);
                w.Write(0); w.Write(0); w.Write(true);
                w.Write(1); w.Write(0); w.Write(false);
                w.Write(2); w.Write(1); w.Write(true);
                w.Write("SolidGround"); w.Write(1); w.Write(3);
                w.Write("SolidWall"); w.Write(3); w.Write(4);
                WriteFrame(w, "flag", 0, new Rect(0.5f, 0.5f, 0.25f, 0.5f), -0.5f);
            });
        }

        static void WriteFrame(BinaryWriter w, string id, byte flags, Rect uv, float minY)
        {
            w.Write(id); w.Write(flags);
            w.Write(uv.x); w.Write(uv.y); w.Write(uv.width); w.Write(uv.height);
            w.Write(-0.5f); w.Write(minY); w.Write(0.5f); w.Write(minY + 1f);
        }

        static void WriteAnim(BinaryWriter w, string id, string name, int loops, LoopMode mode, int[] frames, float[] times, int next)
        {
            w.Write(id); w.Write(name); w.Write(loops); w.Write((byte)mode); w.Write(0);
            w.Write(frames.Length);
            for (int i = 0; i < frames.Length; i++)
            {
                w.Write(frames[i]);
                w.Write(times[i]);
            }
            w.Write(next);
        }

        static byte[] Write(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
                write(w);
            return stream.ToArray();
        }

        /// <summary>A fresh Resources folder for this test's definition files.</summary>
        public static string NewResources()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sprite-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Resources.Folder = dir;
            return dir;
        }

        /// <summary>An atlas as the collector's inspector holds it: a definition file, a blank texture, one material.</summary>
        public static SpriteAtlas Atlas(string name, string xml = null, byte[] bytes = null, bool tileSheet = false, int width = 256, int height = 128)
        {
            string dir = Resources.Folder;
            if (xml != null)
                File.WriteAllText(Path.Combine(dir, name + ".xml"), xml);
            else
                File.WriteAllBytes(Path.Combine(dir, name + ".bytes"), bytes);
            return new SpriteAtlas
            {
                Textures = new List<TextureReference> { new TextureReference { Texture = new Texture2D(width, height) } },
                Materials = new List<Material> { new Material(Shader.Find("Sprites/Default")) },
                DefinitionFile = (TextAsset)Resources.Load(name, typeof(TextAsset)),
                DefinitionIsBytes = xml == null,
                IsTileSheet = tileSheet,
            };
        }

        /// <summary>
        /// A level with an orthographic main camera (layers 0-7) at 32 pixels per unit and a
        /// SpriteCollector loading the atlases.
        /// </summary>
        public static SpriteCollector Scene(params SpriteAtlas[] atlases)
        {
            SpriteCollector collector = null;
            Host.BuildScene(() =>
            {
                var camGo = new GameObject("Main Camera");
                camGo.tag = "MainCamera";
                camGo.transform.position = new Vector3(0, 0, -10);
                var cam = camGo.AddComponent<Camera>();
                cam.orthographic = true;
                cam.cullingMask = 0xFF;
                var go = new GameObject("[_Sprites_]");
                collector = go.AddComponent<SpriteCollector>();
                collector.SpriteCameraSettings = new List<SpriteCameraSetting> { new SpriteCameraSetting(cam) { PixelsPerUnit = 32 } };
                collector.Atlases = new List<SpriteAtlas>(atlases);
            });
            return collector;
        }
    }
}
