using System.Collections.Generic;
using System.Reflection;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Gui;
using UnityEngine;
using ZalteVio;
using ZalteVio.ToddlerGarage;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The layer of the paint screen's GUI controls, drawn by the GUI camera.</summary>
        const int GuiLayer = 8;

        /// <summary>
        /// Level "Paint": a canvas of 64x64 tiles between the side icons; a touch paints a stroke in a
        /// random palette colour with the brush, glitter sound and stars; the trash can (bottom right)
        /// clears the canvas, "back_btn" (top left) loads Menu. One world unit is one screen pixel, as
        /// the background's scale (Unity's 10-unit plane times 100 for 1024 pixels) shows.
        /// </summary>
        static void Paint()
        {
            Camera main = Kit.OrthoCamera("Main Camera", 384f, ~(1 << GuiLayer));
            Camera gui = Kit.OrthoCamera("GUI Camera", 384f, 1 << GuiLayer, 1f, false);

            // The Rapid managers the paint screen reads: clock and cameras, sprite scale, pools.
            Kit.Obj("[Runtime]").AddComponent<RapidRuntime>();
            SpriteCollector sprites = Kit.Obj("[_Sprites_]").AddComponent<SpriteCollector>();
            sprites.DebugMessages = false;
            sprites.SpriteCameraSettings = new List<SpriteCameraSetting>
            {
                new SpriteCameraSetting(main) { PixelsPerUnit = 1f },
                new SpriteCameraSetting(gui) { PixelsPerUnit = 1f },
            };
            Kit.ScenePools(QuadPrefab());

            GameObject paintObject = Kit.Obj("Paint");
            Kit.Obj("InputHub").AddComponent<InputHub>().AppHandle = paintObject;
            ToddlerPaint paint = paintObject.AddComponent<ToddlerPaint>();
            paint.BG = Kit.Obj("BG", null, 0f, 0f, 10f);
            Kit.Art(paint.BG, 10f, 10f);
            paint.CameraConvert = main;
            paint.percentageIcons = 0.9f;
            paint.CanvasMin = Kit.Obj("CanvasMin", paintObject.transform, -320f, -352f).transform;
            paint.CanvasMax = Kit.Obj("CanvasMax", paintObject.transform, 320f, 352f).transform;
            paint.QuadPool = new PoolReference { Id = "PaintQuad" };
            paint.BrushTextures = new[] { Brush(32) };

            // The side icons: three right, three left; the top right one shows the paint colour.
            paint.Icon02 = Icon("Icon02", 0f, 200f);
            paint.Icon03 = Icon("Icon03", 0f, 60f);
            paint.Icon04 = Icon("Icon04", 0f, -80f);
            paint.Icon06 = Icon("Icon06", 0f, 130f);
            paint.Icon07 = Icon("Icon07", 0f, -10f);
            paint.Icon08 = Icon("Icon08", 0f, -150f);
            paint.ColorableItems = new List<SpriteBase> { paint.Icon02.GetComponent<SpriteEdit>() };

            GameObject back = Kit.Obj("back_btn", null, 0f, 300f, -1f);
            back.layer = GuiLayer;
            PixelArt(back, 80, 80);
            Button button = back.AddComponent<Button>();
            button.ClickSound = new AudioReference();
            button.ReciverObject = paintObject;
            paint.BackButton = back.transform;

            GameObject trash = Kit.Obj("TrashCan", null, 0f, -250f, -1f);
            PixelArt(trash, 80, 100);
            Kit.Box(trash, 80f, 100f);
            Kit.Sound(trash, "Trash", 0.5f);
            trash.AddComponent<TrashCan>().Paint = paintObject;
            paint.TrashCan = trash.transform;

            paint.AudioGlitter = Kit.Obj("Glitter");
            Kit.Sound(paint.AudioGlitter, "Glitter", 2f);
            GameObject stars = Kit.Obj("Stars", null, 0f, 0f, -2f);
            paint.StarTransform = stars.transform;
            paint.StarParticles = stars.AddComponent<ParticleEmitter>();
            paint.StarParticlesAnim = stars.AddComponent<ParticleAnimator>();
        }

        /// <summary>A canvas tile: a pooled sprite quad whose material gets the tile's texture.</summary>
        static GameObject QuadPrefab()
        {
            GameObject quad = Host.CreatePrefab("PaintQuad");
            quad.AddComponent<MeshFilter>();
            quad.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
            quad.AddComponent<SpriteQuad>();
            quad.AddComponent<PooledObject>();
            return quad;
        }

        /// <summary>A round brush of size pixels: full strength inside, fading to nothing at its edge.</summary>
        static Texture2D Brush(int size)
        {
            var brush = new Texture2D(size, size);
            brush.name = "Brush" + size;
            var pixels = new Color32[size * size];
            float radius = size * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = new Vector2(x + 0.5f - radius, y + 0.5f - radius).magnitude;
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(255f * Mathf.Clamp01((radius - d) / (radius * 0.25f))));
                }
            }
            brush.SetPixels32(pixels);
            brush.Apply();
            return brush;
        }

        /// <summary>A side icon: a sprite of 100x100 pixels (ToddlerPaint lines it up by its size) and a GUI control over it.</summary>
        static Transform Icon(string name, float x, float y)
        {
            GameObject icon = Kit.Obj(name, null, x, y, -1f);
            icon.layer = GuiLayer;
            icon.AddComponent<SpriteEdit>().Size2 = new Vector2(100f, 100f);
            icon.AddComponent<Control>().BoundsExtend = new Vector2(50f, 50f);
            return icon.transform;
        }

        /// <summary>Blank art of width by height pixels at one pixel per world unit.</summary>
        static SpriteRenderer PixelArt(GameObject go, int width, int height)
        {
            SpriteRenderer art = go.AddComponent<SpriteRenderer>();
            art.sprite = UnityEngine.Sprite.Create(Kit.Blank(width, height, go.name), new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 1f);
            return art;
        }
    }
}
