/*
 * Turns presses and drags into brush stamps on a canvas split into 64-pixel tiles. Awake readies
 * the quad pool. Start then scales the background, places the side icons and calls LoadGame, which
 * builds the tile textures, per-tile colour grids, display quads and full-size colour grid;
 * ResetGame then clears them. AssignPointer starts each stroke with a random colour, and Update
 * keeps stamping pointers in the Painting state. Every stamp goes through SetPixel, which flags
 * its tile, and UpdateChangedTextures uploads the flagged tiles after each stamp or line.
 */
using System.Collections.Generic;
using Rapid;
using Rapid.Collections;
using Rapid.Input;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Gui;
using Rapid.Unity.Localization;
using Rapid.Xml;
using UnityEngine;

namespace ZalteVio.ToddlerGarage
{
    /// <summary>
    /// Painting screen: keeps a full-size colour grid plus a grid of 64x64 textured quads, and only
    /// re-uploads the tiles touched since the last upload.
    /// </summary>
    // Declares IPointerHandler, whose three members it holds: InputHub registers the handler it finds on AppHandle.
    public class ToddlerPaint : MonoExtended, IGuiEventReciever, IPointerHandler
    {
        /// <summary>
        /// Both sizes are overwritten in Start before LoadGame reads them.
        /// </summary>
        private int CanvasWidth = 1024;
        private int CanvasHeight = 1024;
        private Color32 _paintColor=new Color32(240,0,0,255);
        /// <summary>
        /// Half the brush height in pixels, recomputed by SetBrushSize. Paint uses it as the offset
        /// on both axes.
        /// </summary>
        private int _brushSizeHalf = 16;
        /// <summary>
        /// World units per canvas pixel, taken from the layer-0 camera setting in LoadGame.
        /// GetCanvasPixel divides by it.
        /// </summary>
        private float _pixelsToWorld = 1;
        private Vector2 _canvasSize = Vector2.zero;
        public GameObject BG;
        public float percentage1;
        public float percentage2;
        public float percentageIcons;
        public Transform TrashCan;
        public Transform BackButton;
        public Transform Icon02;
        public Transform Icon03;
        public Transform Icon04;
        public Transform Icon06;
        public Transform Icon07;
        public Transform Icon08;
        public Transform LeftSquare;
        public Transform RigthSquare;
        public Transform UpSquare;
        public Transform DownSquare;
        public Transform LeftB;
        public Transform RigthB;
        public Transform UpB;
        public Transform DownB;
        public float Inset = 120;
        public Transform WhiteQuad;
        private PaintMode _paintMode;
        /// <summary>
        /// One texture per 64x64 tile; these are what the quads display.
        /// </summary>
        private SectorGridSquared2<Texture2D> _canvas;
        /// <summary>
        /// A CPU copy of each tile's pixels, uploaded whole by UpdateChangedTextures.
        /// </summary>
        private GridSquared2<GridSquared2<Color32>> _canvasGrids;
        private GridSquared2<SpriteQuad> _canvasQuads;
        /// <summary>
        /// A dirty flag per tile, set by SetPixel and cleared after upload.
        /// </summary>
        private GridSquared2<bool> _canvasesChanged;
        private IGrid2<Color32>[] _brushes;
        /// <summary>
        /// Colour of every canvas pixel. Paint reads it to blend and to skip pixels that already
        /// match.
        /// </summary>
        private GridSquared2<Color32> _grid;
        private int _brushIndex = 0;
        private Aabb2 _canvasBounds = new Aabb2();
        public GameObject AudioGlitter;
        public Camera CameraConvert;
        public Transform CanvasMin;
        public Transform CanvasMax;
        public Transform CanvasAreaMin;
        public Transform CanvasAreaMax;
        public Transform FrameCenter;
        public List<SpriteBase> ColorableItems;
        public Texture2D[] BrushTextures;
        public PoolReference QuadPool;
        public Transform StarTransform;
        public ParticleEmitter StarParticles;
        public ParticleAnimator StarParticlesAnim;
        public enum PaintMode
        {
            Brush,
            FloodFill,
        }

        /// <summary>
        /// Custom pointer state set by AssignPointer on a stroke start. Update paints only pointers
        /// that carry it.
        /// </summary>
        private const int Painting = 32;
        /// <summary>
        /// Tile edge in pixels. A 2048x1024 canvas gives 32x16 tiles.
        /// </summary>
        private const int SubSize = 64;

        /// <summary>
        /// AssignPointer picks one entry at random for each new stroke.
        /// </summary>
        public Color32[] PaintColors = new Color32[]
        {
            new Color32( 254,218,218,255),
            new Color32(201 , 201 , 201,255),
            new Color32( 255,183, 220,255),
            new Color32(170 , 213, 167,255),
            new Color32( 181 , 247,170,255),
            new Color32( 255,0,4,255),
            new Color32(25, 33 , 233,255),
            new Color32( 0,133,44,255),
            new Color32(0 , 225 , 28,255),
            new Color32(56,110,255,255),
            new Color32(131,37,255,255),
            new Color32( 255, 183, 0,255),
            new Color32( 0,255, 252,255),
            new Color32( 255,255, 0,255),
        };

        /// <summary>
        /// Reused list holding one WorldPointer per camera, handed to the GUI in AssignPointer.
        /// </summary>
        private  List<WorldPointer> _pointers;
        protected override void Awake()
        {
            base.Awake();
            // Has to run before Start, because LoadGame pulls the tile quads from this pool.
            QuadPool.Initialize(this);
        }

        private void Start()
        {
        float TargetWidth;
        float TargetHeight;
        float ScreenWidth;
        float ScreenHeight;
                TargetWidth= 1024;
                TargetHeight = 786;
            // The background scale follows the visible world size. With orthographic size 384 on a
            // 1024x768 screen, the view is 768 high and 1024 wide, so the scales are 100 and
            // 768/786*108, about 105.5.
            ScreenHeight = Camera.main.orthographicSize*2;
            ScreenWidth = (ScreenHeight/Screen.height)*Screen.width;
            float bgScaleX = ScreenWidth/ TargetWidth*100;
            float bgScaleY = ScreenHeight / TargetHeight*(108);
            BG.transform.localScale= new Vector3(bgScaleX,bgScaleY,0.1f);
            CanvasWidth = 2048;
            CanvasHeight = 1024;
            // These are two world x values at screen fractions 1-percentageIcons and
            // percentageIcons, mirrored about the centre. Each icon is offset from one of them by
            // a fifth of its width.
            float LeftSide= CameraConvert.ScreenToWorldPoint( new Vector3(Screen.width * (1-percentageIcons),Screen.height *0.5f,502.1f)).x;
            float RightSide = CameraConvert.ScreenToWorldPoint( new Vector3(Screen.width * percentageIcons , Screen.height * 0.5f, 502.1f)).x;
            Icon02.position = new Vector3(RightSide - Icon02.GetComponent<SpriteEdit>().Size2.x*0.2f,Icon02.position.y,Icon02.position.z);
            Icon03.position = new Vector3(RightSide- Icon03.GetComponent<SpriteEdit>().Size2.x*0.2f,Icon03.position.y , Icon03.position.z);
            Icon04.position = new Vector3(RightSide-Icon04.GetComponent<SpriteEdit>().Size2.x*0.2f,Icon04.position.y,Icon04.position.z );
            TrashCan.position = new Vector3(RightSide-35+TrashCan.GetComponent<SpriteRenderer>().sprite.bounds.size.x*1,TrashCan.position.y, TrashCan.position.z);
            Icon06.position = new Vector3(LeftSide + Icon06.GetComponent<SpriteEdit>().Size2.x * 0.2f, Icon06.position.y, Icon06.position.z);
            Icon07.position = new Vector3(LeftSide + Icon07.GetComponent<SpriteEdit>().Size2.x * 0.2f, Icon07.position.y, Icon07.position.z);
            Icon08.position = new Vector3(LeftSide + Icon08.GetComponent<SpriteEdit>().Size2.x * 0.2f, Icon08.position.y, Icon08.position.z);
            BackButton.position = new Vector3(LeftSide + 35, BackButton.position.y, BackButton.position.z);
            // Order matters: ResetGame clears the tiles and grids that LoadGame creates.
            LoadGame();
            ResetGame();
        }

        /// <summary>
        /// Also called from TrashCan. It clears to transparent white and restores the red brush.
        /// </summary>
        public void ResetGame()
        {
            ClearCanvas();
            SetPaintColor( new Color32(240,0,0,255));
            SetPaintMode(PaintMode.Brush);
        }

        public IGrid2<Color32> CurrentBrush
        {
            // Valid only after LoadGame has filled _brushes.
            get { return _brushes[_brushIndex]; }
        }

        public void LoadGame()
        {
            int layer = 0;
            SpriteCameraSetting cameraSetting = SpriteDatabase.Current.GetCameraSetting(layer);
            _pixelsToWorld = cameraSetting.Scale;
            _canvasBounds = new Aabb2(CanvasMin.position, CanvasMax.position);
            _canvasSize = _canvasBounds.Size;
            // Width is capped at 2048 and rounded up to a power of two, e.g. 1500 px becomes 2048.
            // Height stays at the value set in Start.
            // World size over world-per-pixel scale gives pixels, as in the other lines.
            CanvasWidth = Mathr.Min(Mathr.RoundInt(_canvasSize.x / _pixelsToWorld), 2048);
            CanvasWidth = Mathr.IsPowerOfTwo(CanvasWidth) ? CanvasWidth : Mathr.NextPowerOfTwo(CanvasWidth);
            _canvas = new SectorGridSquared2<Texture2D>(new Point2(CanvasWidth / SubSize, CanvasHeight / SubSize), SubSize);
            for (Point2 p = Point2.Zero; p.y < _canvas.Height; p.y++)
            {
                for (p.x = 0; p.x < _canvas.Width; p.x++)
                {
                    // Linear textures with no mipmaps. Point filtering and clamping keep tile
                    // edges sharp and stop them sampling the opposite edge.
                    _canvas[p] = new Texture2D(SubSize, SubSize, TextureFormat.ARGB32, false, true);
                    _canvas[p].anisoLevel = 0;
                    _canvas[p].filterMode = FilterMode.Point;
                    _canvas[p].wrapMode = TextureWrapMode.Clamp;
                    _canvas[p].Clear(new Color32(255, 255, 255, 0));
                    _canvas[p].Apply(false);
                }
            }
            _canvasGrids = new GridSquared2<GridSquared2<Color32>>(_canvas.Size);
            _canvasesChanged = new GridSquared2<bool>(_canvas.Size);
            _canvasesChanged.Fill(false);
            _canvasQuads = new GridSquared2<SpriteQuad>(_canvas.Size);
            for (Point2 p = Point2.Zero; p.y < _canvas.Height; p.y++)
            {
                for (p.x = 0; p.x < _canvas.Width; p.x++)
                {
                    // Each tile grid starts as transparent white, the same as its texture.
                    _canvasGrids[p] = new GridSquared2<Color32>(SubSize, SubSize);
                    _canvasGrids[p].Fill(new Color32(255, 255, 255, 0));
                    SpriteQuad quad = QuadPool.GetObject<PooledObject>().GetComponent<SpriteQuad>();
                    // Each quad spans 64 pixels in world units and sits at its tile's pixel offset
                    // from CanvasMin, anchored bottom-left. Tile (2, 1) therefore starts 128
                    // pixels right of and 64 above that corner.
                    quad.SetSize(SubSize * _pixelsToWorld, SubSize * _pixelsToWorld);
                    quad.Anchors = SpriteFlags.AnchorLeft | SpriteFlags.AnchorBottom;
                    quad.transform.SetParent(CanvasMin.transform, new Vector3(p.x * SubSize * _pixelsToWorld, p.y * SubSize * _pixelsToWorld));
                    quad.Layer = layer;
                    quad.SetActive(true);
                    quad.renderer.material.mainTexture = _canvas[p];
                    _canvasQuads[p] = quad;
                }
            }

            for (Point2 p = Point2.Zero; p.y < _canvas.Height; p.y++)
            {
                for (p.x = 0; p.x < _canvas.Width; p.x++)
                {
                    // A quad whose top-right corner lies outside the bounds stays hidden. With
                    // bounds 1500 pixels wide, column 23 (1472 to 1535) is hidden, and columns 0
                    // to 22 show.
                    _canvasQuads[p].SetActive(_canvasBounds.Contains(_canvasQuads[p].Bounds2.Max));
                }
            }
            _grid = new GridSquared2<Color32>(CanvasWidth, CanvasHeight);
            // Starts opaque white, unlike the tiles. ResetGame then refills it with transparent
            // white through ClearCanvas.
            _grid.Fill(new Color32(255, 255, 255, 255));
            _brushes = new IGrid2<Color32>[BrushTextures.Length];
            for (int i = 0; i < BrushTextures.Length; i++)
            {
                // Paint reads each brush pixel's alpha as its stamp weight.
                _brushes[i] = BrushTextures[i].ToMap();
            }
            // Sets the half size for the brush at the current index, which is 0 on first load.
            SetBrushSize(_brushIndex);

        }



        public void QuitGame()
        {
            // Clears the grids, detaches and deactivates each quad, and destroys each tile
            // texture.
            _grid = null;
            foreach (SpriteQuad quad in _canvasQuads)
            {
                quad.renderer.material.mainTexture = null;
                quad.transform.parent = null;
                quad.SetActive(false);
            }
            for (int i = 0; i < _canvas.Capacity; i++)
            {
                Destroy(_canvas[i]);
            }
            _canvas = null;
            _brushes = null;
        }

        /// <summary>
        /// Runs QuitGame when the application exits.
        /// </summary>
        private void OnApplicationQuit()
        {
            QuitGame();
        }


        private void ClearCanvas()
        {
            ClearCanvas(new Color32(255, 255, 255, 0));
        }

        private void ClearCanvas(Color32 color)
        {
            // The texture, the tile grid and the full grid all get the same colour, so Paint's
            // comparisons against _grid match what is shown.
            for (int i = 0; i < _canvas.Capacity; i++)
            {
                _canvas[i].Clear(color);
                // The cleared tile is uploaded, so the screen shows it cleared.
                _canvas[i].Apply(false);
                _canvasGrids[i].Fill(color);
            }
            _grid.Fill(color);
        }

        private void UpdateChangedTextures()
        {
            // Uploads only flagged tiles. A stamp touching 4 tiles costs 4 uploads of 64x64 pixels
            // instead of the whole canvas.
            for (Point2 p = Point2.Zero; p.y < _canvas.Height; p.y++)
            {
                for (p.x = 0; p.x < _canvas.Width; p.x++)
                {
                    if (_canvasesChanged[p])
                    {
                        Texture2D texture = _canvas[p];
                        // The tile grid's element count must equal the texture's 64*64 = 4096
                        // pixels.
                        texture.SetPixels32(_canvasGrids[p].Elements);
                        texture.Apply(false);
                        _canvasesChanged[p] = false;
                    }
                }
            }
        }

        private void SetPaintColor(Color32 color)
        {
            _paintColor = color;
            // Recolours each step of the star particles' colour animation and keeps its alpha. A
            // channel of 240 becomes 240/255, about 0.94.
            Color[] colors = StarParticlesAnim.colorAnimation;
            for (int i = 0; i < colors.Length; i++)
            {
                Color c = colors[i];
                c.r = 1 / 255f * color.r;
                c.g = 1 / 255f * color.g;
                c.b = 1 / 255f * color.b;
                colors[i] = c;
            }
            StarParticlesAnim.colorAnimation = colors;
            for (int i = 0; i < ColorableItems.Count; i++)
            {
                // Tinted items show the current stroke colour.
                ColorableItems[i].Tint = _paintColor;
            }
        }

        private void SetPaintMode(PaintMode mode)
        {
            _paintMode = mode;
        }

        private void SetBrushSize(int index)
        {
            _brushIndex = index;
            _brushSizeHalf = CurrentBrush.Height / 2;
        }

        private void Update()
        {

            // FloodFill has no case here, so that mode paints nothing per frame.
            switch (_paintMode)
            {
                case PaintMode.Brush:
                    for (int i = 0; i < InputHub.Current.Manager.Pointers.Count; i++)
                    {
                        InputPointer pointer = InputHub.Current.Manager.Pointers[i];
                        // Skips released pointers and those AssignPointer did not mark, such as
                        // pointers the GUI took.
                        if (pointer.IsReleased)
                            continue;
                        if (pointer.State != Painting)
                            continue;
                        Paint(pointer);
                    };
                    break;
            }
        }

        private void Paint(InputPointer p)
        {
            Vector2 screenDelta = p.ScreenDelta;
            // Frames without movement add no stamp; the press point itself was stamped once in
            // AssignPointer.
            if (screenDelta.AbsComponents() < 1)
                return;
            Vector3 screenPos = CameraConvert.ScreenToWorldPoint(p.ScreenPosition);
            // A move of more than 6 screen pixels is filled with a line of stamps from the
            // previous position. Outside the editor, a touch in its Began phase gets a single
            // stamp instead.
            if (screenDelta.SqrMagnitude() > 6 * 6 && (p.Touch.phase != TouchPhase.Began || Application.isEditor))
            {
                Vector3 prev = CameraConvert.ScreenToWorldPoint(p.ScreenPosition - screenDelta);
                Vector3 delta = screenPos - prev;
                float distance = delta.Magnitude();
                // Stamps every 6 world units along the move. For a 20-unit move, the stamps fall
                // at 0, 6, 12 and 18.
                PaintLine(prev, delta * (1 / distance), distance, 6);
                UpdateChangedTextures();
            }
            else
            {
                Paint(screenPos);
                UpdateChangedTextures();
            }
            // The star emitter follows the stroke and emits on each painted frame.
            StarTransform.localPosition = screenPos;
            StarParticles.Emit();
        }

        private void PaintLine(Vector2 origin, Vector2 dir, float distance, float step)
        {
            Vector2 p = origin;
            Vector2 s = dir * step;
            // Stamps start at origin and stop before distance is reached; distance 18 stamps at 0,
            // 6 and 12. The end point becomes the next frame's origin.
            for (float i = 0; i < distance; i += step)
            {
                Paint(p);
                p += s;
            }
        }

        private Point2 GetCanvasPixel(Vector2 worldPos)
        {
            // Divides the offset from the canvas corner by world units per pixel. At 0.5 per
            // pixel, an offset of (10, 4) gives pixel (20, 8).
            Vector2 delta = worldPos - _canvasBounds.Min;
            return (delta/ _pixelsToWorld).Point();
        }

        private Texture2D GetCanvas(Point2 world)
        {
            // Returns the tile texture that holds the given canvas pixel.
            return _canvas[_canvas.ToSector(world)];
        }

        private void Paint(Vector2 worldPosition)
        {
            IGrid2<Color32> brush = CurrentBrush;
            Color32 color = _paintColor;

            Point2 mid = GetCanvasPixel( worldPosition);
            // The brush box starts half a brush down and left of the centre pixel. A 32-pixel
            // brush at (100, 50) covers x 84 to 115 and y 34 to 65.
            Point2 min = mid - new Point2(_brushSizeHalf, _brushSizeHalf);
            Point2 world = min;
            for (Point2 local = Point2.Zero; local.y < brush.Height; local.y++, world.y++)
            {
                // Rows and columns outside the canvas are skipped one by one, so a stamp at the
                // edge is clipped rather than dropped.
                if (world.y < 0 || world.y >= CanvasHeight) continue;
                world.x = min.x;
                for (local.x = 0; local.x < brush.Width; local.x++, world.x++)
                {
                    if (world.x < 0 || world.x >= CanvasWidth)
                        continue;
                    Color32 original = _grid.Get(world);
                    byte weight = brush.Elements[brush.ToIndex(local)].a;
                    switch (weight)
                    {
                        case 0:
                            continue;
                        case 255:
                            // A fully weighted pixel already near the paint colour, within 10 as
                            // EqualsRgb measures it, is left alone. This keeps repeated stamps
                            // from flagging tiles again.
                            if (original.EqualsRgb(color, 10))
                                continue;
                            SetPixel(world, color);
                            break;
                        default:
                            // A partial weight blends old and new by weight/255, so alpha 128
                            // mixes about half and half. Alpha is forced opaque so blends over
                            // cleared transparent pixels still show.
                            Color32 c = (weight / 255f).Lerp(original, color);
                            c.a = 255;
                            SetPixel(world, c);
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Writes the pixel to the full grid and to its tile grid, at its position minus the tile
        /// origin, then flags the tile. With 64-pixel tiles, pixel (130, 70) goes to tile (2, 1) at
        /// (2, 6).
        /// </summary>
        private void SetPixel(int x, int y, Color32 color)
        {
            _grid.Set(x, y, color);
            Point2 sector = _canvas.ToSector(x,y);
            Point2 world = new Point2(x, y);
            _canvasGrids[sector].Set(world - _canvas.ToWorld(sector), color);
            _canvasesChanged[sector] = true;
        }

        /// <summary>
        /// Same steps as the int overload; Paint calls this one.
        /// </summary>
        private void SetPixel(Point2 world, Color32 color)
        {
            _grid.Set(world, color);
            Point2 sector = _canvas.ToSector(world);
            _canvasGrids[sector].Set(world - _canvas.ToWorld(sector), color);
            _canvasesChanged[sector] = true;
        }

        /// <summary>
        /// Runs for each new pointer. The GUI controls get the pointer first, as one WorldPointer
        /// per camera, and painting starts only when none of them takes it.
        /// </summary>
        public bool AssignPointer(InputPointer pointer)
        {
            Camera[] allCameras = CameraManager.Current.AllCameras;
            _pointers = _pointers ?? new List<WorldPointer>(allCameras.Length);
            _pointers.Clear();
            for (int i = 0; i < allCameras.Length; i++)
                _pointers.Add(new WorldPointer(pointer, allCameras[i]));
            if (Control.AssignPointer(_pointers, Application.isEditor))
            {
                // Update skips Used pointers, so a press on a control never paints.
                pointer.State = InputState.Used;
                return true;
            }
            switch(_paintMode)
            {
                case PaintMode.Brush:
                    if(!AudioGlitter.audio.isPlaying)
                        AudioGlitter.audio.Play();
                    // The glitter sound loops while painting, and ReleasePointer turns looping
                    // off.
                    AudioGlitter.audio.loop= true;
                    // The integer Range excludes its maximum, so any of the 14 colours can come
                    // up, and each stroke can change colour.
                    SetPaintColor(PaintColors[UnityEngine.Random.Range(0,PaintColors.Length)]);
                    // Stamps the press point at once, because Paint(InputPointer) ignores frames
                    // without movement.
                    Paint(CameraConvert.ScreenToWorldPoint(pointer.ScreenPosition));
                    UpdateChangedTextures();
                    // Marks the pointer so Update keeps stamping it.
                    pointer.State = Painting;
                    return true;
                case PaintMode.FloodFill:
                    // FloodFill claims the pointer but paints nothing.
                    return true;
            }
            return false;
        }

        public void ReleasePointer(InputPointer pointer)
        {
            // With looping off, the clip that is playing finishes and does not repeat.
            AudioGlitter.audio.loop = false;
        }

        public bool CanReceivePointers
        {
            get { return Active; }
        }

        public void OnClick(IGuiClickable sender, WorldPointer pointer)
        {
            string senderName = sender.Name;
            switch (senderName)
            {
                // The back button loads the Menu scene; any other name is only logged.
                case "back_btn":
                    Application.LoadLevel("Menu");
                    break;
                default:
                    Debug.Log("Unhandled gui event " + senderName);
                    break;
            }

        }

        public void OnSubmit(TextInput sender)
        {
        }

        public void OnSnap(ScrollList sender)
        {
        }
    }
}
