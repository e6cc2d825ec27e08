using System;
using System.IO;
using System.Linq;
using Example;
using Rapid.Sprites;
using UnityEngine;
using Xunit;
using ZalteVio.ToddlerGarage;

namespace Game.Tests
{
    /// <summary>The paint game, as the example builds its scene, driven by touches.</summary>
    public class PaintTests : AppTest
    {
        /// <summary>
        /// Read by every test, so it has to be set before any test runs; the constructor sets it
        /// once the level's first frame has run.
        /// </summary>
        readonly ToddlerPaint _paint;

        public PaintTests() : base(false)
        {
            Program.Setup();
            Host.LoadLevel("Paint");
            // The frame after LoadLevel is what lets the scene lay out its icons and tiles before
            // the tests read them.
            Host.Frame();
            _paint = (ToddlerPaint)UnityEngine.Object.FindObjectOfType(typeof(ToddlerPaint));
        }

        /// <summary>The canvas tiles on screen.</summary>
        SpriteQuad[] Tiles()
        {
            // Only children that are active in the hierarchy count, so tiles that exist but are
            // hidden are left out of both the tile count and the pixel sums.
            return _paint.CanvasMin.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.GetComponent<SpriteQuad>()).ToArray();
        }

        static Texture2D TextureOf(SpriteQuad tile)
        {
            return (Texture2D)tile.renderer.sharedMaterial.mainTexture;
        }

        /// <summary>Pixels of the shown tiles that are painted (not transparent).</summary>
        int Painted()
        {
            // Any alpha above zero counts, so the blended soft edge of a stroke adds to the total
            // as much as its full-strength middle.
            return Tiles().Sum(t => TextureOf(t).GetPixels32().Count(c => c.a > 0));
        }

        /// <summary>The colour of the canvas at a screen point (transparent where no tile is shown).</summary>
        Color32 At(Vector2 screen)
        {
            Vector2 world = _paint.CameraConvert.ScreenToWorldPoint(screen);
            // The bounds test is half-open, so a point on the border between two tiles belongs to
            // only one of them.
            SpriteQuad tile = Tiles().FirstOrDefault(t => world.x >= t.Bounds2.Min.x && world.x < t.Bounds2.Max.x && world.y >= t.Bounds2.Min.y && world.y < t.Bounds2.Max.y);
            if (tile == null)
                return new Color32(0, 0, 0, 0);
            // Truncating the world offset gives the pixel index, which treats one world unit as
            // one pixel. For example, world (130.7, 40.2) on a tile whose Min is (128, 0) reads
            // pixel (2, 40).
            Vector2 local = world - tile.Bounds2.Min;
            return TextureOf(tile).GetPixel((int)local.x, (int)local.y);
        }

        static Vector2 At(GameObject go)
        {
            return Pointer.ScreenPoint(go);
        }

        static bool Same(Color32 a, Color32 b)
        {
            // Compares the four channels exactly, with no tolerance for blending.
            return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        }

        [Fact]
        public void StartLaysOutTheIconsAndTilesAndADragPaintsAStrokeThatFollowsThePointer()
        {
            float left = _paint.CanvasMin.position.x, right = _paint.CanvasMax.position.x;
            // Each right-hand icon must sit at least one pixel right of the canvas's right edge on
            // screen, and no further right than the screen width.
            foreach (Transform icon in new[] { _paint.Icon02, _paint.Icon03, _paint.Icon04, _paint.TrashCan })
                Assert.InRange(At(icon.gameObject).x, Pointer.ScreenPoint(_paint.CanvasMax.gameObject).x + 1f, Screen.width);
            foreach (Transform icon in new[] { _paint.Icon06, _paint.Icon07, _paint.Icon08, _paint.BackButton })
                Assert.InRange(At(icon.gameObject).x, 0f, Pointer.ScreenPoint(_paint.CanvasMin.gameObject).x - 1f);
            SpriteQuad[] tiles = Tiles();
            // 110 tiles, each 64 pixels wide, must be shown, and together they must span exactly
            // from the left edge of the canvas to its right edge in world space.
            Assert.Equal(10 * 11, tiles.Length);
            Assert.All(tiles, t => Assert.Equal(64, TextureOf(t).width));
            Assert.Equal(right, tiles.Max(t => t.Bounds2.Max.x));
            Assert.Equal(left, tiles.Min(t => t.Bounds2.Min.x));

            Vector2 start = new Vector2(300f, 384f), end = new Vector2(700f, 384f);
            // A fixed seed makes the random choice of paint colour the same on every run.
            UnityEngine.Random.seed = 1;
            Pointer.Drag(start, end - start);

            // One palette colour at full strength, the brush's soft edge blended, along the whole path
            // over several tiles; the brush icon shows the colour; glitter and stars went with it.
            Color32 paint = At(start);
            Assert.Contains(_paint.PaintColors, c => Same(c, paint));
            Assert.True(Same(paint, _paint.Icon02.GetComponent<SpriteEdit>().Tint));
            // Samples every 8 pixels along the 400-pixel stroke, 51 points in all, and each one
            // must be the full paint colour.
            for (float x = start.x; x <= end.x; x += 8f)
                Assert.True(Same(paint, At(new Vector2(x, 384f))));
            // 15 pixels off the centre line lies in the brush's soft edge: it is still opaque, but
            // lighter than the paint, with a larger channel sum.
            Color32 edge = At(new Vector2(500f, 384f + 15f));
            Assert.True(edge.a == 255 && !Same(edge, paint) && edge.r + edge.g + edge.b > paint.r + paint.g + paint.b);
            // 20 pixels past the release point is still transparent, so the stroke ends where the
            // pointer let go.
            Assert.Equal(0, At(new Vector2(end.x + 20f, 384f)).a);
            Assert.True(tiles.Count(t => TextureOf(t).GetPixels32().Any(c => c.a > 0)) >= 7);
            Assert.Contains("audio play Glitter on Glitter", Host.Messages);
            Assert.False(_paint.AudioGlitter.audio.loop);
            Assert.True(_paint.StarParticles.emitCount > 0);
            // After the drag, the star effect sits at the world x of the final pointer position,
            // to three decimals.
            Assert.Equal(_paint.CameraConvert.ScreenToWorldPoint(end).x, _paint.StarTransform.localPosition.x, 3);

            // Released: the pointer moving on paints nothing more.
            int painted = Painted();
            Input.SetMousePosition(new Vector2(200f, 200f));
            Program.Wait(0.2f);
            Assert.Equal(painted, Painted());
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheTrashCanClearsTheCanvas()
        {
            Pointer.Drag(new Vector2(300f, 300f), new Vector2(300f, 100f));
            Assert.True(Painted() > 0);

            // A drag with zero offset acts as a tap on the trash can.
            Pointer.Drag(At(_paint.TrashCan.gameObject), Vector2.zero);

            Assert.Contains("audio play Trash on TrashCan", Host.Messages);
            Assert.Equal(0, Painted());
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void BackLoadsTheMenuAndQuittingFreesTheTiles()
        {
            // The back button is found by its scene object name.
            Pointer.Drag(At(GameObject.Find("back_btn")), Vector2.zero);
            Assert.Equal("Menu", Host.LoadedLevelName);

            Host.LoadLevel("Paint");
            Host.Frame();
            var paint = (ToddlerPaint)UnityEngine.Object.FindObjectOfType(typeof(ToddlerPaint));
            // Unlike Tiles(), this keeps inactive children too, so the quit check below covers
            // every tile.
            SpriteQuad[] tiles = paint.CanvasMin.Cast<Transform>().Select(t => t.GetComponent<SpriteQuad>()).ToArray();
            // The textures are kept here because the assert below expects each material's
            // mainTexture to be cleared on quit.
            Texture2D[] textures = tiles.Select(TextureOf).ToArray();
            Assert.Empty(Host.Exceptions);
            Host.SendToAll("OnApplicationQuit");
            Assert.All(tiles, t => Assert.True(t.transform.parent == null && !t.gameObject.activeSelf && t.renderer.sharedMaterial.mainTexture == null));
            // The engine stops after OnApplicationQuit; one more frame here only carries out the Destroy requests.
            Host.Frame();
            // Once that frame has run, each destroyed texture compares equal to null.
            Assert.All(textures, t => Assert.True(t == null));
        }

        [Fact]
        public void ATouchOnAnIconIsTheGuisAndATouchAtTheCanvasCornerPaintsOnlyInside()
        {
            // A drag that starts on an icon and moves 30 pixels up is handled by the GUI: it
            // paints nothing and plays no glitter sound.
            Pointer.Drag(At(_paint.Icon07.gameObject), new Vector2(0f, 30f));
            Assert.Equal(0, Painted());
            Assert.DoesNotContain("audio play Glitter on Glitter", Host.Messages);

            // A tap exactly on the canvas's CanvasMin corner. The range bounds the part of the
            // brush dab that falls inside the canvas.
            Pointer.Drag(Pointer.ScreenPoint(_paint.CanvasMin.gameObject), Vector2.zero);
            Assert.InRange(Painted(), 150, 260);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheCanvasWidthInPixelsIsItsWorldWidthOverTheWorldPerPixelScale()
        {
            // Two pixels per world unit: 32-unit tiles, and the canvas (640 units) still covered to its right edge.
            SpriteCameraSetting setting = SpriteDatabase.Current.GetCameraSetting(0);
            setting.PixelsPerUnit = 2f;
            setting.UpdateScale();
            _paint.LoadGame();
            // At two pixels per unit, a 64-pixel tile is 32 world units wide. Only those tiles are
            // taken, and the right-most of them must still reach CanvasMax.
            SpriteQuad[] halves = Tiles().Where(t => t.Width == 32f).ToArray();
            Assert.Equal(_paint.CanvasMax.position.x, halves.Max(t => t.Bounds2.Max.x));
            Assert.Empty(Host.Exceptions);
        }
    }
}
