namespace Rapid.Sprites
{
	using Rapid.Unity;
	using Rapid.Xml;
	using UnityEngine;
	
	/// <summary>
	/// A mesh module that generates a single quad.
	/// </summary>
	public abstract class SpriteBase : MonoExtended, IObject, ISpriteQuad, IColorable, IMeshable, IObject2D, IRenderable
	{
		/// <summary>INTERNAL The base size for every sprite object. It is set and copied from when a sprite is created.</summary>
		protected Vector2 _size = Vector2.one;	
		/// <summary>INTERNAL Stores the sprite's position offset.</summary>
		[HideInInspector]
		[SerializeField]
		protected Vector3 _offset = Vector3.zero;	
		/// <summary>INTERNAL Stores flags for options and anchors.</summary>
		[SerializeField]
		[HideInInspector]
		protected SpriteFlags _flags = SpriteFlags.AnchorImageCenter | SpriteFlags.ClockwiseWinding | SpriteFlags.AssignUVs | SpriteFlags.AssignColors;
		/// <summary>The default state for flags on all sprite objects.</summary>
		public const SpriteFlags DefaultFlags = SpriteFlags.AnchorImageCenter | SpriteFlags.ClockwiseWinding | SpriteFlags.AssignUVs | SpriteFlags.AssignColors;
		/// <summary>Mask containing all possible anchors.</summary>
		public const SpriteFlags AnchorFlags = SpriteFlags.AnchorImageCenter | SpriteFlags.AnchorTop | SpriteFlags.AnchorLeft | SpriteFlags.AnchorCenter 
			| SpriteFlags.AnchorRight | SpriteFlags.AnchorBottom;
		/// <summary>Quad indices for the default clockwise setting.</summary>
		public static readonly int[] ClockwiseQuadTris = new int[] { 0, 3, 1, 3, 2, 1 };
		/// <summary>Quad indices for the alternative counter-clockwise setting.</summary>
		public static readonly int[] CounterClockwiseQuadTris = new int[] { 3, 0, 2, 0, 1, 2 };
		/// <summary>Full UVs for static animations.</summary>
		public static readonly Vector2[] FullUVs = new Vector2[] { Vector2.up, Vector2.zero, Vector2.right, Vector2.one };
		
		/// <summary>
		/// Gets or sets the render layer of this object.
		/// </summary>
		public override int Layer
		{
			// Changing the layer regenerates the quad, and setting the same layer is skipped to
			// avoid a rebuild.
			get {
				return gameObject.layer;
			}
			set {
				if (gameObject.layer == value) {
					return;
				}
				gameObject.layer = value;
				UpdateQuad();
			}
		}
		
		/// <summary>
		/// Gets the bounds of either the renderer, collider or transform.position.
		/// </summary>
		public override Bounds Bounds3
		{
			get {
				// The renderer is checked before the collider, so a rendered sprite reports visual
				// bounds; with neither, a zero-size box at the position is returned.
				if (renderer != null) {
					return renderer.bounds;
				}
				if (collider != null) {
					return collider.bounds;
				}
				return new Bounds(Position3, Vector3.zero);
			}
		}
		
		/// <summary>
		/// Gets this object's renderer. Usually a MeshRenderer.
		/// </summary>
		public virtual new Renderer renderer
		{
			get {
				return gameObject.GetComponent<Renderer>();
			}
		}
		
		/// <summary>Gets or sets the transform's width along the X axis.</summary>
		public float Width
		{
			get {
				return Size2.x;
			}
			set {
				SetSize(value, Height);
			}
		}
		
		/// <summary>Gets or sets the transform's height along the Y axis.</summary>
		public float Height
		{
			get {
				return Size2.y;
			}
			set {
				SetSize(Width, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the unscaled (by transform) size of this sprite.
		/// </summary>
		public virtual Vector2	Size2
		{
			get { return _size; }
			// Setting any size, including through Width, Height or SetSize, turns on FixedSize so
			// that the sheet no longer sets the size.
			set {
				_size = value;
				SetFlags(SpriteFlags.FixedSize, true);
				UpdateQuad();
			}
		}
		
		/// <summary>
		/// Gets or sets the Z rotation of this sprites transform.
		/// </summary>
		public float Rotation2
		{
			get { return transform.rotation.eulerAngles.z; }
			set { transform.rotation = Quaternion.Euler(0, 0, value); }
		}
		
		/// <summary>
		/// Gets or sets the sprite's mesh offset (defaults to the mesh's center).
		/// </summary>
		public Vector3 Offset
		{
			get {
				return _offset;
			}
			set {
				_offset = value;
				UpdateQuad();
			}
		}
		
		/// <summary>Gets or sets the sprite's tint opacity. Min = 0, Max = 1.</summary>
		public float OpacityPercent
		{
			get {
				// This scales a byte from 0 to 255 into the range 0 to 1; for example 128 gives
				// about 0.502.
				return Opacity * (1f / 255f);
			}
			set {
				Opacity = Mathr.PercentToByte(value);
			}
		}
		
		/// <summary>
		/// Gets or sets all flags.
		/// </summary>
		public SpriteFlags Flags
		{
			get {
				return _flags;
			}
			set {
				// The triangles are rebuilt only when the winding bit actually changes, because
				// UpdateQuad does not reorder indices.
				bool oldWinding = ClockwiseWinding;
				_flags = value;
				UpdateQuad();
				if (oldWinding != ClockwiseWinding) {
					UpdateWinding();
				}
			}
		}
		
		/// <summary>
		/// Gets or sets anchor settings like: Image center, left, top, bottom, right, etc.
		/// </summary>
		public SpriteFlags Anchors
		{
			get {
				return (_flags & AnchorFlags);
			}
			set {
				// All anchor bits are cleared first, so setting one anchor cannot leave another
				// active.
				SetFlags(AnchorFlags, false);
				SetFlags(value, true);
				UpdateQuad();
			}
		}
		
		/// <summary>
		/// Gets or sets the winding state of the regenerated quad.
		/// </summary>
		public bool ClockwiseWinding
		{
			get {
				return GetFlags(SpriteFlags.ClockwiseWinding);
			}
			set {
				bool old = ClockwiseWinding;
				SetFlags(SpriteFlags.ClockwiseWinding, value);
				UpdateQuad();
				if (old != value) {
					UpdateWinding();
				}
			}
		}
		
		/// <summary>
		/// Gets or sets whether or not the sprite will retain a fixed size or be set by the sheet.
		/// </summary>
		public bool FixedSize
		{
			get {
				return GetFlags(SpriteFlags.FixedSize);
			}
			set {
				SetFlags(SpriteFlags.FixedSize, value);
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether to render this sprite.
		/// </summary>
		public abstract bool RenderEnabled { get; set; }

		/// <summary>
		/// Gets or sets the frame reference for this quad.
		/// </summary>
		public abstract SpriteFrameReference Frame { get; set; }

		/// <summary>
		/// Determines whether the renderer or sprite is visible.
		/// </summary>
		public abstract bool IsVisible { get; }

		/// <summary>
		/// Gets or sets the tint of this sprite.
		/// </summary>
		public abstract Color32 Tint { get; set; }

		/// <summary>
		/// Gets or sets the opacity of this sprite.
		/// </summary>
		public abstract byte Opacity { get; set; }

		/// <summary>
		/// Gets the shared mesh for this sprite.
		/// </summary>
		public abstract Mesh Mesh { get; }

		/// <summary>
		/// Creates an array of normals (just -Vector3.forward) for a quad.
		/// </summary>
		/// <returns></returns>
		public static Vector3[] QuadNormals()
		{
			return new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
		}
		
		/// <summary>
		/// Assigns a mesh's triangle indices for its vertices.
		/// </summary>
		/// <param name="clockWise">Winding state of the triangles.</param>
		/// <param name="tris">Mesh tris.</param>
		/// <param name="start">Starting position in the mesh.</param>
		/// <param name="vertexStart">Starting vertex index.</param>
		public static void GenerateQuadTriangles(bool clockWise, int[] tris, int start, int vertexStart)
		{
			// Both orders describe the same two triangles over vertices 0 to 3 (top-left,
			// bottom-left, bottom-right, top-right), just facing opposite ways. tris must have
			// room for six entries from start.
			int[] order = clockWise ? ClockwiseQuadTris : CounterClockwiseQuadTris;
			tris[start + 0] = vertexStart + order[0];
			tris[start + 1] = vertexStart + order[1];
			tris[start + 2] = vertexStart + order[2];
			tris[start + 3] = vertexStart + order[3];
			tris[start + 4] = vertexStart + order[4];
			tris[start + 5] = vertexStart + order[5];
		}
		
		/// <summary>
		/// Creates a vector for the given anchor using the specified size.
		/// </summary>
		/// <param name="anchor">Anchor determines the position offset of the vector.</param>
		/// <param name="size">(x, y) size of the vector to create relative to said anchor.</param>
		/// <param name="min">Gets the minimum offset.</param>
		/// <param name="max">Gets the maximum offset.</param>
		public static void GetAnchorOffset(SpriteFlags anchor, Vector2 size, out Vector2 min, out Vector2 max)
		{
			min = max = Vector2.zero;
			// The image center anchor leaves both offsets at zero, so it overrides any other
			// anchor bits; the frame's own edges then decide placement.
			if ((anchor & SpriteFlags.AnchorImageCenter) == SpriteFlags.AnchorImageCenter) {
				return;
			}
			bool l = (anchor & SpriteFlags.AnchorLeft) == SpriteFlags.AnchorLeft;
			bool r = (anchor & SpriteFlags.AnchorRight) == SpriteFlags.AnchorRight;
			bool t = (anchor & SpriteFlags.AnchorTop) == SpriteFlags.AnchorTop;
			bool b = (anchor & SpriteFlags.AnchorBottom) == SpriteFlags.AnchorBottom;
			// Left puts the origin on the left edge, right on the right edge, and otherwise the
			// origin is centered. For a width of 10, left gives x from 0 to 10, right gives -10 to
			// 0, and neither gives -5 to 5.
			min.x = !l ? (!r ? size.x * -0.5f : -size.x) : 0;
			// Top puts the origin on the top edge, so y runs from -size.y to 0; bottom runs from 0
			// to size.y.
			min.y = !t ? (!b ? size.y * -0.5f : 0) : -size.y;
			max.x = !l ? (!r ? size.x * 0.5f : 0) : size.x;
			max.y = !t ? (!b ? size.y * +0.5f : size.y) : 0;
		}
		
		/// <summary>
		/// Creates a vector for the given anchor using the specified size.
		/// </summary>
		/// <param name="anchor">Anchor determines the position offset of the vector.</param>
		/// <param name="size">(x, y) size of the vector to create relative to said anchor.</param>
		/// <param name="scissor">A scissor rectangle to clip offsets, if Rect.zero no clipping.</param>
		/// <param name="min">Gets the minimum offset.</param>
		/// <param name="max">Gets the maximum offset.</param>
		public static void GetAnchorOffset(SpriteFlags anchor, Vector2 size, Rect scissor, out Vector2 min, out Vector2 max)
		{
			min = max = Vector2.zero;
			if ((anchor & SpriteFlags.AnchorImageCenter) == SpriteFlags.AnchorImageCenter) {
				return;
			}
			bool l = (anchor & SpriteFlags.AnchorLeft) == SpriteFlags.AnchorLeft;
			bool r = (anchor & SpriteFlags.AnchorRight) == SpriteFlags.AnchorRight;
			bool t = (anchor & SpriteFlags.AnchorTop) == SpriteFlags.AnchorTop;
			bool b = (anchor & SpriteFlags.AnchorBottom) == SpriteFlags.AnchorBottom;
			min.x = !l ? (!r ? size.x * -0.5f : -size.x) : 0;
			min.y = !t ? (!b ? size.y * -0.5f : 0) : -size.y;
			max.x = !l ? (!r ? size.x * 0.5f : 0) : size.x;
			max.y = !t ? (!b ? size.y * +0.5f : size.y) : 0;
			VMath.Scissor(ref min, ref max, scissor);
		}
		
		/// <summary>
		/// Calculates vertex positions based upon a given size, offset, and texture frame.
		/// </summary>
		/// <param name="verts">Array of verts to assign to.</param>
		/// <param name="start">Starting index of verts in verts.</param>
		/// <param name="frame">Frame reference to use.</param>
		/// <param name="size">Size of the quad.</param>
		/// <param name="offset">Offset of the quad.</param>
		public static void CalculateVertices(Vector3[] verts, int start, SpriteFrameReference frame, SpriteFlags flags, Vector3 offset, Vector2 size)
		{
			Vector2 min, max;
			// The sheet computes the frame's edges; the flags argument is not used here.
			frame.Sheet.Frames.CalculateEdges(frame.Index, size, out min, out max);
			AssignVertices(verts, offset, ref min, ref max, start);
		}
		
		/// <summary>
		/// Adds a mesh offset to a vertex list and assigns them from the given index.
		/// </summary>
		public static void AssignVertices(Vector3[] verts, Vector3 offset, ref Vector2 min, ref Vector2 max, int index)
		{
			float left   = offset.x + min.x;
			float right  = offset.x + max.x;
			float bottom = offset.y + min.y;
			float top    = offset.y + max.y;
			
			// The vertex order is top-left, bottom-left, bottom-right, top-right, which the quad
			// triangle tables index into.
			verts[index + 0] = new Vector3(left, top, offset.z);
			verts[index + 1] = new Vector3(left, bottom, offset.z);
			verts[index + 2] = new Vector3(right, bottom, offset.z);
			verts[index + 3] = new Vector3(right, top, offset.z);
		}
		
		/// <summary>
		/// Adds a mesh offset to a vertex list and assigns them from 0.
		/// </summary>
		public static void AssignVertices(Vector3[] verts, Vector3 offset, ref Vector2 min, ref Vector2 max)
		{
			float left   = offset.x + min.x;
			float right  = offset.x + max.x;
			float bottom = offset.y + min.y;
			float top    = offset.y + max.y;

			verts[0] = new Vector3(left, top, offset.z);
			verts[1] = new Vector3(left, bottom, offset.z);
			verts[2] = new Vector3(right, bottom, offset.z);
			verts[3] = new Vector3(right, top, offset.z);
		}
		
		/// <summary>
		/// Clips the quad edges to a scissor rectangle and assigns the offset vertices from 0.
		/// </summary>
		/// <param name="verts">Array of verts to assign to.</param>
		/// <param name="offset">Offset of the quad.</param>
		/// <param name="scissors">Scissor rectangle to clip against.</param>
		/// <param name="min">Minimum edge, clipped by the scissor.</param>
		/// <param name="max">Maximum edge, clipped by the scissor.</param>
		public static void AssignVertices(Vector3[] verts, Vector3 offset, Rect scissors, ref Vector2 min, ref Vector2 max)
		{
			Vector2 bottomLeft = Vector2.zero, topRight = Vector2.zero;
			// min and max are replaced by their clipped values, so the caller's vectors also
			// change.
			VMath.Scissor(min, max, scissors, out min, out max);
			bottomLeft.x = min.x + offset.x;
			bottomLeft.y = min.y + offset.y;
			topRight.x = max.x + offset.x;
			topRight.y = max.y + offset.y;
			verts[0] = new Vector3(bottomLeft.x, topRight.y, offset.z);
			verts[1] = new Vector3(bottomLeft.x, bottomLeft.y, offset.z);
			verts[2] = new Vector3(topRight.x, bottomLeft.y, offset.z);
			verts[3] = new Vector3(topRight.x, topRight.y, offset.z);
		}
		
		/// <summary>
		/// Sets the RGB of this object, preserving the Alpha.
		/// </summary>
		/// <param name="rgb">(R, G, B) value to tint with.</param>
		public void SetRgb(Color32 rgb)
		{
			// The current alpha is copied in first, so only the RGB channels change.
			rgb.a = Tint.a;
			Tint = rgb;
		}
		
		/// <summary>
		/// Checks if a set of flags are on.
		/// </summary>
		/// <param name="flags">Flags to check.</param>
		/// <returns></returns>
		public bool GetFlags(SpriteFlags flags)
		{
			// This returns true only when every requested bit is set, so a mask of several flags
			// needs all of them.
			return (_flags & flags) == flags;
		}
		
		/// <summary>
		/// Assigns flag bits.
		/// </summary>
		/// <param name="flags">Flags to toggle.</param>
		/// <param name="on">The state of the flags.</param>
		public void SetFlags(SpriteFlags flags, bool on)
		{
			_flags = on ? (_flags | flags) : (_flags & ~flags);
		}
		
		/// <summary>
		/// Toggles flag bits.
		/// </summary>
		/// <param name="flag">Flags to toggle.</param>
		public void ToggleFlag(SpriteFlags flag)
		{
			_flags ^= flag;
		}
		
		/// <summary>
		/// Compares a set of flags to a specific the given flag.
		/// </summary>
		/// <param name="flags">Flags to compare.</param>
		/// <param name="flag">Flag to compare against.</param>
		/// <returns>True if the flag is included in the flags.</returns>
		public bool CompareFlag(SpriteFlags flags, SpriteFlags flag)
		{
			// This returns true when the given bits are either set in both sets of flags or clear
			// in both.
			return GetFlags(flag) == ((flags & flag) == flag);
		}
		
		/// <summary>
		/// Overwrites the current anchor flag (disables other anchor flags and assigns new flag).
		/// </summary>
		/// <param name="flag">Anchor flag to assign.</param>
		public void OverwriteAnchorFlag(SpriteFlags flag)
		{
			SetFlags(AnchorFlags, false);
			SetFlags(flag, true);
		}
		
		protected override void Awake()
		{
			base.Awake();
			Setup();
		}
		
		/// <summary>
		/// Sets up necessary Components and assigns material properties.
		/// </summary>
		public virtual void Setup()
		{	
		}
		
		/// <summary>
		/// Updates the triangle winding of the mesh.
		/// </summary>
		public abstract void UpdateWinding();
		
		/// <summary>
		/// Regenerates the quad.
		/// </summary>
		public abstract void UpdateQuad();
		
		/// <summary>
		/// Attempts to initialize this sprite for use in worlds.
		/// </summary>
		/// <returns>True if initialization succeeded, false otherwise.</returns>
		public abstract bool TryInitialize();
		
		/// <summary>
		/// Handles editor initialization.
		/// </summary>
		public abstract void EditorInitialize();
		
		/// <summary>
		/// Sets the size of the sprite.
		/// </summary>
		/// <param name="width">Width to set.</param>
		/// <param name="height">Height to set.</param>
		public void SetSize(float width, float height)
		{
			Size2 = new Vector2(width, height);
		}
		
		/// <summary>
		/// Sets the center position to a specific offset from the center of the image.
		/// </summary>
		/// <param name="offset"></param>
		public void CenterPivot(Vector2 offset)
		{
			// If the center anchor is already set the pivot is left as is, and the offset is
			// ignored.
			if (GetFlags(SpriteFlags.AnchorCenter)) {
				return;
			}
			Vector2 oldCenter = Bounds2.Center;
			Anchors = SpriteFlags.AnchorCenter;
			// The transform is moved by the change in the bounds center, so the sprite stays still
			// on screen while its anchor changes.
			Vector2 diff = oldCenter - Bounds2.Center;
			transform.localPosition += new Vector3(diff.x + offset.x, diff.y + offset.y, 0);
		}
		
		/// <summary>
		/// Calculates an anchored offset from the current center.
		/// </summary>
		/// <param name="anchor">Anchor to base the offset on.</param>
		/// <returns>An anchored offset.</returns>
		public Vector2 GetAnchoredPosition(RectangleAnchor2 anchor)
		{
			return Center2 + VMath.GetOffset(anchor, Size2 * 0.5f);
		}
		
		/// <summary>
		/// Moves a vector relative to this sprite's anchor.
		/// </summary>
		/// <param name="vector">Vector to move relative to the anchor.</param>
		/// <remarks>If the vector doesn't coincide, this method will fail.</remarks>
		public void AnchorRelative(ref Vector2 vector)
		{
			// Left takes priority over right and top over bottom when both are set.
			if (GetFlags(SpriteFlags.AnchorLeft)) {
				vector.x += Size2.x * 0.5f;
			} else if (GetFlags(SpriteFlags.AnchorRight)) {
				vector.x -= Size2.x * 0.5f;
			}
			if (GetFlags(SpriteFlags.AnchorTop)) {
				vector.y -= Size2.y * 0.5f;
			} else if(GetFlags(SpriteFlags.AnchorBottom)) {
				vector.y += Size2.y * 0.5f;
			}
		}
		
		/// <summary>
		/// Flips the sprite's winding state only.
		/// </summary>
		public void FlipWinding()
		{
			SetFlags(SpriteFlags.ClockwiseWinding, !ClockwiseWinding);
			UpdateWinding();
		}
		
		/// <summary>
		/// Negates the sprite's local position, this does not change anchors.
		/// </summary>
		public void FlipOffset()
		{
			_offset.x = -_offset.x;
			UpdateQuad();
		}
		
		/// <summary>
		/// Flips the local position of this sprite (negates x position).
		/// </summary>
		public void FlipLocalPosition()
		{
			Vector3 pos = transform.localPosition;
			pos.x = -pos.x;
			transform.localPosition = pos;
		}
		
		/// <summary>
		/// Flips the sprite's winding state, anchoring and local position.
		/// </summary>
		public virtual void Flip()
		{
			SetFlags(SpriteFlags.ClockwiseWinding, !ClockwiseWinding);
			UpdateWinding();
			FlipAnchorInternal();
			_offset.x = -_offset.x;
			// A root object's position is not mirrored; only a child moves to the other side of
			// its parent.
			if (transform.parent != null) {
				FlipLocalPosition();
			}
			UpdateQuad();
		}
		
		/// <summary>
		/// Flips the anchor only.
		/// </summary>
		public void FlipAnchor()
		{
			FlipAnchorInternal();
			UpdateQuad();
		}
		
		/// <summary>
		/// Flips the anchor (without updating the quad).
		/// </summary>
		internal void FlipAnchorInternal()
		{
			// Only horizontal anchors are swapped, since the flip mirrors along X.
			if (GetFlags(SpriteFlags.AnchorLeft)) {
				SetFlags(SpriteFlags.AnchorLeft, false);
				SetFlags(SpriteFlags.AnchorRight, true);
			} else if (GetFlags(SpriteFlags.AnchorRight)) {
				SetFlags(SpriteFlags.AnchorRight, false);
				SetFlags(SpriteFlags.AnchorLeft, true);
			}
		}
		
		/// <summary>
		/// INTERNAL Performs necessary setup after a prefab or object for this class is created.
		/// </summary>
		/// <param name="source">The destination of cloned properties. Can be null.</param>
		public override void OnCreated(ICloneable source)
		{
			Setup();
			if (source == null) {
				return;
			}
			ISprite sprite = source as ISprite;
			if (sprite != null) {
				CloneProperties(sprite);
			}
		}
		
		/// <summary>
		/// Copies the properties of a given object to this object.
		/// </summary>
		/// <param name="other">The source to copy properties and data to this object from.</param>
		public override void Clone(ICloneable other)
		{
			ISprite sprite = other as ISprite;
			if (sprite != null) {
				CloneProperties(sprite);
			}
			other.OnCloned();
		}
		
		/// <summary>
		/// INTERNAL Performs necessary cleanup/reset after cloning.
		/// </summary>
		public override void OnCloned()
		{
		}
		
		/// <summary>
		/// Clones SpriteBase properties from a destination object.
		/// </summary>
		/// <param name="other">Object to clone properties from.</param>
		public virtual void CloneProperties(ISprite other)
		{
			// The flags are copied again after Size2, because the Size2 setter forces FixedSize
			// on; the source's FixedSize state wins.
			_flags = other.Flags;
			_offset = other.Offset;
			// The tint is copied only when both sprites assign colors.
			if (other.GetFlags(SpriteFlags.AssignColors) && GetFlags(SpriteFlags.AssignColors)) {
				Tint = other.Tint;
			}
			Size2 = other.Size2;
			_flags = other.Flags;
		}
		
		/// <summary>
		/// Saves this object into an Xml node.
		/// </summary>
		/// <returns>A new Xml node containing save data for this object.</returns>
		public override XmlNode ToXml()
		{
			return SaveBaseSettings();
		}
		
		/// <summary>
		/// Loads this object from an Xml node.
		/// <param name="node">Xml data deserialized from a file.</param>
		/// </summary>
		public override void FromXml(XmlNode node)
		{
			ReadBaseSettings(node);
		}
		
		/// <summary>
		/// Stores the state of this object in an Xml node.
		/// </summary>
		/// <returns>A new Xml node containing save data for this object.</returns>
		public override XmlNode SaveStateXml()
		{
			return ToXml();
		}
		
		/// <summary>
		/// Loads the state of this object from an Xml node.
		/// <param name="node">Xml data deserialized from a file.</param>
		/// </summary>
		public override void LoadStateXml(XmlNode node)
		{
			FromXml(node);
		}
		
		/// <summary>
		/// Saves settings to an Xml node.
		/// </summary>
		/// <returns>An xml node containing saved data about this object.</returns>
		protected XmlNode SaveBaseSettings()
		{
			XmlNode node = new XmlNode("SpriteBase");
			node.CreateAttribute("Offset").SetVector3(_offset);
			// The size is saved only when it is fixed; otherwise the sheet supplies it on load.
			if (GetFlags(SpriteFlags.FixedSize)) {
				node.CreateAttribute("Size").SetVector2(Size2);
			}
			if (GetFlags(SpriteFlags.AssignColors)) {
				node.CreateAttribute("Tint").SetColorRGB(Tint);
				node.CreateAttribute("Opacity", Opacity);
			}
			node.CreateAttribute("Flags", _flags);
			return node;
		}
		
		/// <summary>
		/// Loads saved settings from an Xml node.
		/// </summary>
		/// <param name="node">Node containing serialized settings to load from.</param>
		protected void ReadBaseSettings(XmlNode node)
		{
			XmlAttribute attribute = node.TryGetAttribute("Flags");
			// Missing flags fall back to DefaultFlags. Setup runs after flags and offset are
			// loaded but before size and tint are applied. Saved flags ("A, B") come back from
			// text as several values, so all of them are parsed.
			_flags = (attribute == null) ? DefaultFlags : Enum<SpriteFlags>.Parse(attribute.CombinedValues());
			attribute = node.TryGetAttribute("Offset");
			if (attribute != null) {
				_offset = attribute.GetVector3();
			}
			Setup();
			attribute = node.TryGetAttribute("Size");
			if (attribute != null) {
				Size2 = attribute.GetVector2();
			}
			attribute = node.TryGetAttribute("Tint");
			if (attribute != null) {
				Tint = attribute.GetColor32();
			}
			attribute = node.TryGetAttribute("Opacity");
			if (attribute != null) {
				Opacity = attribute.ValueByte;
			}
		}
	}
}
