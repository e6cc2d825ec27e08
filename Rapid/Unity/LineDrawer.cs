/*
 * Queues debug shapes during a frame and renders them with immediate-mode GL from the camera this
 * component sits on: 3D lines, 2D lines, quads, filled circles, rings and circle outlines. Each
 * kind is stored in its own array of small structs with a separate count, and the public Draw
 * methods only append to these arrays. Nothing is drawn until OnPostRender sets each material pass
 * and calls DrawLines, which walks every array up to its count inside GL.Begin/End blocks. Counts
 * are reset in Update and again after rendering, so shapes must be queued each frame after this
 * component's Update runs and before the camera renders. A shared current color is set by several
 * color-taking methods and used by the overloads that take no color.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Rapid.Unity {
    public class LineDrawer : MonoBehaviour, ILineDrawer, ILineDrawer2 {
        /// <summary>
        /// Z coordinate given to every 2D line and quad vertex; circles and rings are drawn at z 0
        /// instead, and 3D lines keep their own z.
        /// </summary>
        public static float DrawDepth = -1;
        /// <summary>
        /// Set in Awake, so with several instances the last one to wake is the one stored here.
        /// </summary>
        public static LineDrawer Instance { get; set; }
        public Material Material;
        public Camera camera { get { return _camera; } }
        private Camera _camera = null;

        /// <summary>
        /// Twenty fixed offsets that the circle routines scale by the radius and add to the center;
        /// consecutive entries form the edges, and the last one is joined back to the first.
        /// </summary>
        private static readonly Vector2[] CirclePoints20 = { new Vector2(0, 1), new Vector2(-0.309017f, 0.9510565f), new Vector2(-0.5877853f, 0.8090169f), new Vector2(-0.8090171f, 0.5877852f), new Vector2(-0.9510566f, 0.3090169f), new Vector2(-1, -1.693467E-07f), new Vector2(-0.9510565f, -0.3090172f), new Vector2(-0.8090169f, -0.5877855f), new Vector2(-0.5877851f, -0.8090172f), new Vector2(-0.3090167f, -0.9510567f), new Vector2(3.294841E-07f, -1), new Vector2(0.3090174f, -0.9510565f), new Vector2(0.5877857f, -0.8090169f), new Vector2(0.8090174f, -0.587785f), new Vector2(0.9510568f, -0.3090166f), new Vector2(1, 4.796966E-07f), new Vector2(0.9510565f, 0.3090175f), new Vector2(0.8090168f, 0.5877858f), new Vector2(0.5877848f, 0.8090175f), new Vector2(0.3090164f, 0.9510568f) };
        internal struct LineSegment2 {
            internal Vector2 A;
            internal Vector2 B;
            internal Color32 Color;
            /// <summary>
            /// The Color argument is stored as Color32 through Unity's implicit conversion.
            /// </summary>
            public void Set(Vector2 a, Vector2 b, Color color) {
                A = a;
                B = b;
                Color = color;
            }
            public void Render() {
                GL.Color(Color);
                GL.Vertex3(A.x, A.y, DrawDepth);
                GL.Vertex3(B.x, B.y, DrawDepth);
            }
        }
        internal struct LineSegment3 {
            internal Vector3 A;
            internal Vector3 B;
            internal Color32 Color;
            public void Set(Vector3 a, Vector3 b, Color32 color) {
                A = a;
                B = b;
                Color = color;
            }
            public void Render() {
                GL.Color(Color);
                GL.Vertex(A);
                GL.Vertex(B);
            }
        }
        internal struct QuadSegment2 {
            internal Vector2 A;
            internal Vector2 B;
            internal Vector2 C;
            internal Vector2 D;
            internal Color32 Color;
            public void Set(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color32 color) {
                A = a;
                B = b;
                C = c;
                D = d;
                Color = color;
            }
            public void Render() {
                GL.Color(Color);
                GL.Vertex3(A.x, A.y, DrawDepth);
                GL.Vertex3(B.x, B.y, DrawDepth);
                GL.Vertex3(C.x, C.y, DrawDepth);
                GL.Vertex3(D.x, D.y, DrawDepth);
            }
        }
        /// <summary>
        /// Holds the circle geometry for both fills and outlines; Thickness decides in DrawLines
        /// whether a filled circle is drawn as a solid disc (zero or less) or as a ring (above
        /// zero).
        /// </summary>
        internal struct CircleSegment2 {
            internal Circle2 Circle;
            internal Color32 Color;
            internal float Thickness;
            public void Set(Vector2 p, float r, float t, Color32 c) {
                Circle.Set(p, r);
                Thickness = t;
                Color = c;
            }
        }

        public bool Enable3D = true;
        public bool Enable2D = true;


        private LineSegment2[] _lineSegments2;
        private QuadSegment2[] _quadSegments2;
        private CircleSegment2[] _circleSegments;
        private CircleSegment2[] _circleSegmentOutlines;

        /// <summary>
        /// Default color for the overloads that take no color; several Draw methods overwrite it as
        /// a side effect of calling SetColor.
        /// </summary>
        private Color32 _lastColor = Color.white;
        public Color32 CurrentColor {
            get {
                return _lastColor;
            }
            set {
                _lastColor = value;
            }
        }


        /// <summary>
        /// Only this 3D array grows on demand; the 2D arrays keep the capacity set in Awake.
        /// </summary>
        private LineSegment3[] _lineSegments3 = null;
        protected int _lineCount3 = 0;
        private int _lineCount2 = 0;
        private int _quadCount2 = 0;
        private int _circleSegmentCount = 0;
        private int _circleSegmentOutlineCount = 0;


        /// <summary>
        /// Throws if no Camera is on the same GameObject, because rendering depends on this
        /// object's OnPostRender callback.
        /// </summary>
        protected virtual void Awake() {
            Instance = this;

            _camera = GetComponent<Camera>();
            if (this.camera == null) {
                throw new Exception("LineDrawer needs to be attached to a Camera to render!");
            }

            if (this.Enable3D) {
                _lineSegments3 = new LineSegment3[2048];
            }
            // When Enable2D is false these arrays stay null, so any 2D draw call would index a
            // null array and throw.
            if (this.Enable2D) {
                // Fixed capacity per frame: 2048 lines and quads, 512 circles and outlines; the 2D
                // AddSegment overloads do not check bounds, so writing past these throws
                // IndexOutOfRangeException.
                _lineSegments2 = new LineSegment2[2048];
                _quadSegments2 = new QuadSegment2[2048];
                _circleSegments = new CircleSegment2[512];
                _circleSegmentOutlines = new CircleSegment2[512];
            }
        }

        public void Clear() {
            ClearLines();
        }

        public void SetColor(Color color) {
            _lastColor = color;
        }

        public void SetColor(Color32 color) {
            _lastColor = color;
        }

        /// <summary>
        /// Copies every existing element into a larger array; newLen must be at least the current
        /// length or the copy loop runs past the new array.
        /// </summary>
        internal void ExpandArray3(int newLen) {
            LineSegment3[] newArray = new LineSegment3[newLen];
            for (int i = 0; i < _lineSegments3.Length; i++) {
                newArray[i] = _lineSegments3[i];
            }
            _lineSegments3 = newArray;
        }

        /// <summary>
        /// Grows before writing, doubling capacity: the 2049th segment in a frame turns 2048 slots
        /// into 4096.
        /// </summary>
        private void AddSegment(Vector3 a, Vector3 b, Color32 color) {
            if (_lineCount3 >= _lineSegments3.Length) {
                ExpandArray3(_lineSegments3.Length * 2);
            }
            // Set is called on the array element itself, so the stored struct is changed in place
            // rather than a copy.
            _lineSegments3[_lineCount3++].Set(a, b, color);
        }

        public void DrawLine(Vector3 a, Vector3 b) {
            AddSegment(a, b, _lastColor);
        }

        public void DrawLine(Vector3 a, Vector3 b, Color32 color) {
            AddSegment(a, b, color);
        }

        /// <summary>
        /// These overloads write at the current count and then advance it; the ones without a color
        /// use the current color.
        /// </summary>
        protected virtual void AddSegment(Vector2 a, Vector2 b, Color32 color) {
            _lineSegments2[_lineCount2++].Set(a, b, color);
        }
        protected virtual void AddSegment(Vector2 a, Vector2 b) {
            _lineSegments2[_lineCount2++].Set(a, b, _lastColor);
        }
        protected virtual void AddSegment(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color32 color) {
            _quadSegments2[_quadCount2++].Set(a, b, c, d, color);
        }
        protected virtual void AddSegment(float aX, float aY, float bX, float bY, float cX, float cY, float dX, float dY, Color32 color) {
            _quadSegments2[_quadCount2++].Set(new Vector2(aX, aY), new Vector2(bX, bY), new Vector2(cX, cY), new Vector2(dX, dY), color);
        }
        protected virtual void AddSegment(Vector2 a, Vector2 b, Vector2 c, Vector2 d) {
            _quadSegments2[_quadCount2++].Set(a, b, c, d, _lastColor);
        }
        public void DrawLine(Vector2 a, Vector2 b) {
            AddSegment(a, b, _lastColor);
        }
        public void DrawLine(Vector2 a, Vector2 b, Color32 color) {
            AddSegment(a, b, color);
        }
        /// <summary>
        /// The offset (b.y - a.y, a.x - b.x) is perpendicular to b - a, so the quad extends
        /// thickness on each side of the line. Example: a (0,0), b (2,0), thickness 0.5 gives
        /// offset (0,-0.5) and corners (0,0.5), (0,-0.5), (2,-0.5), (2,0.5). When a equals b, the
        /// offset normalizes to zero and the quad collapses.
        /// </summary>
        public virtual void DrawLine(Vector2 a, Vector2 b, float thickness, Color32 color) {
            var normal = new Vector2(b.y, a.x);
            var normal2 = new Vector2(a.y, b.x);
            var diff = (normal - normal2).normalized * thickness;
            AddSegment(a - diff, a + diff, b + diff, b - diff, color);
        }
        /// <summary>
        /// Uses Camera.main, not this component's camera, to find the visible world area, then
        /// draws 3D lines at depth z spanning from the grid start to the view's far edge.
        /// </summary>
        public void DrawGrid2DIn3D(float gridScale, Color32 gridColor, int subGrids, Color32 subGridColor, float z) {
            Camera c = Camera.main;
            Vector3 min = c.ViewportToWorldPoint(new Vector3(0, 0, 0));
            Vector3 max = c.ViewportToWorldPoint(new Vector3(1f, 1f, 0));
            var initX = Mathr.Relative(min.x, gridScale);
            var initY = Mathr.Relative(min.y, gridScale);

            subGrids = Mathr.Max(subGrids, 0);
            // Example: gridScale 1 with subGrids 3 gives a step of 0.25, so minor lines fall at
            // x+0.25, x+0.5 and x+0.75 before the next major line.
            var subGridInc = subGrids <= 0 ? 0 : (gridScale / (subGrids + 1f));
            // Columns
            for (var x = initX; x < max.x;) {
                var y = initY;
                DrawLine(new Vector3(x, y, z), new Vector3(x, max.y, z), gridColor);
                float subX = x + subGridInc;
                x += gridScale;
                // Skipping the inner loop when there are no subgrids matters because a step of 0
                // would never advance subX and the loop would not end.
                if (subGrids != 0) {
                    while (subX < x) {
                        DrawLine(new Vector3(subX, y, z), new Vector3(subX, max.y, z), subGridColor);
                        subX += subGridInc;
                    }
                }

            }
            // Rows
            for (var y = initY; y < max.y;) {
                var x = initX;
                DrawLine(new Vector3(x, y, z), new Vector3(max.x, y, z), gridColor);
                float subY = y + subGridInc;
                y += gridScale;
                if (subGrids != 0) {
                    while (subY < y) {
                        DrawLine(new Vector3(x, subY, z), new Vector3(max.x, subY, z), subGridColor);
                        subY += subGridInc;
                    }
                }
            }
        }

        /// <summary>
        /// Same layout as DrawGrid2DIn3D, but the lines go into the 2D line array and are drawn at
        /// DrawDepth.
        /// </summary>
        public void DrawGrid2(float gridScale, Color32 gridColor, int subGrids, Color32 subGridColor) {
            Camera c = Camera.main;
            Vector3 min = c.ViewportToWorldPoint(new Vector3(0, 0, 0));
            Vector3 max = c.ViewportToWorldPoint(new Vector3(1f, 1f, 0));
            var initX = Mathr.Relative(min.x, gridScale);
            var initY = Mathr.Relative(min.y, gridScale);

            subGrids = Mathr.Max(subGrids, 0);
            var subGridInc = subGrids <= 0 ? 0 : (gridScale / (subGrids + 1f));

            // Columns
            for (var x = initX; x < max.x;) {
                var y = initY;
                DrawLine(new Vector2(x, y), new Vector2(x, max.y), gridColor);
                float subX = x + subGridInc;
                x += gridScale;
                if (subGrids != 0) {
                    while (subX < x) {
                        DrawLine(new Vector2(subX, y), new Vector2(subX, max.y), subGridColor);
                        subX += subGridInc;
                    }
                }

            }
            // Rows
            for (var y = initY; y < max.y;) {
                var x = initX;
                DrawLine(new Vector2(x, y), new Vector2(max.x, y), gridColor);
                float subY = y + subGridInc;
                y += gridScale;
                if (subGrids != 0) {
                    while (subY < y) {
                        DrawLine(new Vector2(x, subY), new Vector2(max.x, subY), subGridColor);
                        subY += subGridInc;
                    }
                }
            }


        }


        public void DrawQuad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color32 color) {
            AddSegment(a, b, c, d, color);
        }
        /// <summary>
        /// Builds a frame from four quads. Halving the thickness makes each band straddle the given
        /// edge. Example: min (0,0), max (10,10), thickness (2,2) gives an outer box from (-1,-1)
        /// to (11,11) and an inner box from (1,1) to (9,9). North and South span the full outer
        /// width, while West and East fill only the gap between them, so corners are not covered
        /// twice.
        /// </summary>
        public virtual void DrawBox(Vector2 min, Vector2 max, Vector2 thickness, Color32 color) {
            SetColor(color);
            thickness *= 0.5f;
            Vector2 innerMax = max - thickness;
            max += thickness;

            Vector2 innerMin = min + thickness;
            // min moves out to the outer corner; each band below takes its own side's corners.
            min -= thickness;
            // North
            AddSegment(min.x, max.y, max.x, max.y,
                       min.x, innerMax.y, max.x, innerMax.y,
                       color);
            // West
            AddSegment(min.x, innerMax.y, innerMin.x, innerMax.y,
                       min.x, innerMin.y, innerMin.x, innerMin.y,
                       color);
            // East
            AddSegment(innerMax.x, innerMax.y, max.x, innerMax.y,
                       innerMax.x, innerMin.y, max.x, innerMin.y,
                       color);
            // South
            AddSegment(min.x, innerMin.y, max.x, innerMin.y,
                       min.x, min.y, max.x, min.y,
                       color);
        }

        /// <summary>
        /// Thickness 0 marks a filled disc; SetColor also changes the current color for later draws
        /// that take no color.
        /// </summary>
        public void DrawCircle(Vector2 position, float radius, Color32 color) {
            SetColor(color);
            _circleSegments[_circleSegmentCount++].Set(position, radius, 0, color);
        }
        public void DrawCircle(Vector2 position, float radius, float thickness, Color32 color) {
            SetColor(color);
            _circleSegments[_circleSegmentCount++].Set(position, radius, thickness, color);
        }

        /// <summary>
        /// Calls SetColor first because the two-point AddSegment overload takes its color from the
        /// current color; edges run clockwise from the top-left corner.
        /// </summary>
        public virtual void DrawBoxLines(Rect box, Color32 color) {
            // Use current color set from setter
            SetColor(color);
            Vector2 tl = UnityExtensions.GetAnchored(box, RectangleAnchor2.TopLeft);
            Vector2 tr = UnityExtensions.GetAnchored(box, RectangleAnchor2.TopRight);
            Vector2 br = UnityExtensions.GetAnchored(box, RectangleAnchor2.BottomRight);
            Vector2 bl = UnityExtensions.GetAnchored(box, RectangleAnchor2.BottomLeft);
            AddSegment(tl, tr);
            AddSegment(tr, br);
            AddSegment(br, bl);
            AddSegment(bl, tl);
        }

        /// <summary>
        /// The other two corners come from mixing min and max; the four edges close the loop back
        /// at min.
        /// </summary>
        public virtual void DrawBoxLines(Vector2 min, Vector2 max, Color32 color) {
            // Use current color set from setter
            SetColor(color);
            var tl = new Vector2(min.x, max.y);
            var br = new Vector2(max.x, min.y);
            AddSegment(min, tl);
            AddSegment(tl, max);
            AddSegment(max, br);
            AddSegment(br, min);
        }

        /// <summary>
        /// Outlines go into their own array because DrawLines renders them in the GL.LINES block,
        /// not as triangles or quads.
        /// </summary>
        public virtual void DrawCircleLines(Vector2 position, float radius, Color32 color) {
            // Use current color set from setter
            SetColor(color);
            _circleSegmentOutlines[_circleSegmentOutlineCount++].Set(position, radius, 0, color);
        }

        /// <summary>
        /// Clears at the start of this component's frame, so shapes queued earlier in the same
        /// frame, before this Update runs, are dropped.
        /// </summary>
        protected virtual void Update() {
            ClearLines();
        }

        protected virtual void OnPostRender() {

            // Every queued shape is sent once per material pass, so a multi-pass material draws
            // the whole set several times.
            for (var pass = 0; pass < Material.passCount; pass++) {
                Material.SetPass(pass);
                DrawLines();
            }
            // Clearing here keeps one frame's shapes from carrying into the next if Update has not
            // run yet.
            ClearLines();
        }

        protected virtual void ClearLines() {
            _lineCount3 = 0;
            _quadCount2 = 0;
            _circleSegmentCount = 0;
            _circleSegmentOutlineCount = 0;
            _lineCount2 = 0;
        }

        /// <summary>
        /// Draws in a fixed order: 3D lines, then solid discs, then quads and rings together, then
        /// outlines and 2D lines. Each GL mode needs its own Begin/End block, so circles are split
        /// by thickness across two passes over the same array.
        /// </summary>
        public virtual void DrawLines() {
            GL.Begin(GL.LINES);
            for (int i = 0; i < _lineCount3; i++) {
                _lineSegments3[i].Render();
            }
            GL.End();

            // Solid discs are built as separate triangles, each made of an edge point, the center
            // and the next edge point.
            GL.Begin(GL.TRIANGLES);
            for (int i = 0; i < _circleSegmentCount; i++) {
                if (_circleSegments[i].Thickness <= 0)
                    DrawCircleSegment(ref _circleSegments[i], true, CirclePoints20);
            }
            GL.End();

            // Rings share this block because DrawCircleSegmentThick emits four vertices per piece,
            // matching the quads.
            GL.Begin(GL.QUADS);
            for (int i = 0; i < _quadCount2; i++) {
                _quadSegments2[i].Render();
            }
            for (int i = 0; i < _circleSegmentCount; i++) {
                if (_circleSegments[i].Thickness > 0)
                    DrawCircleSegmentThick(ref _circleSegments[i], true, CirclePoints20);
            }
            GL.End();

            // Render outline circles - We need to draw circle outlines in line mode, so 
            // we first cache the circles and need to render them difference as lines.
            GL.Begin(GL.LINES);
            for (int i = 0; i < _circleSegmentOutlineCount; i++) {
                DrawCircleSegment(ref _circleSegmentOutlines[i], false, CirclePoints20);
            }
            // Because this resets the outline count, with a multi-pass material only the first
            // pass draws outlines.
            _circleSegmentOutlineCount = 0;

            for (int i = 0; i < _lineCount2; i++) {
                _lineSegments2[i].Render();
            }
            GL.End();
        }

        /// <summary>
        /// With solid true it emits three vertices per step, giving triangles in a fan around the
        /// center. With solid false it emits two, giving one line per edge in GL.LINES mode.
        /// </summary>
        private void DrawCircleSegment(ref CircleSegment2 segment, bool solid, Vector2[] circPoints) {
            GL.Color(segment.Color);
            Vector2 pos = segment.Circle.Position;
            float radius = segment.Circle.Radius;
            // count is the index of the last point. The loop joins points 0 to 19 pairwise, and
            // the final vertices join point 19 back to point 0, giving 20 edges in all.
            int count = circPoints.Length - 1;
            for (int i = 0; i < count; i++) {
                var vp = (pos + circPoints[i] * radius);
                GL.Vertex3(vp.x, vp.y, 0);
                if (solid) GL.Vertex3(pos.x, pos.y, 0);
                vp = (pos + circPoints[i + 1] * radius);
                GL.Vertex3(vp.x, vp.y, 0);
            }
            // Finish it off
            GL.Vertex(pos + circPoints[count] * radius);
            if (solid) GL.Vertex(pos);
            GL.Vertex(pos + circPoints[0] * radius);
        }
        /// <summary>
        /// Makes one quad per edge between an inner and an outer radius, ordered outer, inner, next
        /// inner, next outer, so the quad's corners go around its edge.
        /// </summary>
        private void DrawCircleSegmentThick(ref CircleSegment2 segment, bool solid, Vector2[] circPoints) {
            GL.Color(segment.Color);
            Vector2 pos = segment.Circle.Position;
            float radius = segment.Circle.Radius;
            // The ring straddles the radius. Example: radius 5 with thickness 2 spans 4 to 6. A
            // thickness over twice the radius makes the inner radius negative, which puts the
            // inner points on the opposite side of the center.
            float inner = radius - segment.Thickness * 0.5f;
            float outer = radius + segment.Thickness * 0.5f;
            int count = circPoints.Length - 1;

            Vector2 vp;
            for (int i = 0; i < count; i++) {
                Vector2 cp = circPoints[i];
                Vector2 cp2 = circPoints[i + 1];

                vp = (pos + cp * outer);
                GL.Vertex3(vp.x, vp.y, 0);
                vp = (pos + cp * inner);
                GL.Vertex3(vp.x, vp.y, 0);
                vp = (pos + cp2 * inner);
                GL.Vertex3(vp.x, vp.y, 0);
                vp = (pos + cp2 * outer);
                GL.Vertex3(vp.x, vp.y, 0);
            }
            // Finish it off
            GL.Vertex(pos + circPoints[count] * outer);
            GL.Vertex(pos + circPoints[count] * inner);
            GL.Vertex(pos + circPoints[0] * inner);
            GL.Vertex(pos + circPoints[0] * outer);
        }
    }
}
