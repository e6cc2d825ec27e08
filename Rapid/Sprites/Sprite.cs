/*
 * Shows one frame of a sprite type from a sheet as a four-vertex quad, sized from the sheet's
 * texture size, the frame's UV extent and a scale. SetType picks the material, shadow flags and
 * atlas scale and then reverts to the type's static frame; it takes a name looked up through
 * SpriteDatabase.Current, or a type object. Each frame change runs UpdateUVs, UpdateSize and
 * UpdateQuad in that order, because the vertices are built from the new size. A null frame
 * collapses the quad to a point, and with the UseScissors flag a rect trims both vertices and UVs.
 * ToXml and FromXml store the type name, scale, material index and scissors.
 */
namespace Rapid.Sprites {
    using UnityEngine;
    using Rapid.Unity;
    using Rapid.Xml;
    
    [AddComponentMenu("Rapid/Sprites/Sprite")]
    public class Sprite : SpriteQuad, ISprite {
        protected SpriteType _spriteType = null;
        
        /// <summary>
        /// Current frame; SpriteFrameReference.Null means the quad is collapsed and UVs and size
        /// are not refreshed.
        /// </summary>
        protected SpriteFrameReference _frame = SpriteFrameReference.Null;
        
        [HideInInspector]
        [SerializeField]
        protected Vector2 _scale = Vector2.one;
        
        [SerializeField]
        [HideInInspector]
        protected byte _materialIndex = 0;
        
        /// <summary>
        /// Used only with scissors: allocated on first need, reused afterwards, and dropped when
        /// scissors are off.
        /// </summary>
        protected Vector2[] _uvs = null;
        
        [HideInInspector]
        [SerializeField]
        protected Rect _scissors = new Rect(0, 0, 1, 1);
        
        /// <summary>
        /// World size of the whole sheet texture for the current Layer, set by SetType; multiplied
        /// by the frame's UV size to give the sprite size.
        /// </summary>
        protected Vector2 _atlasScale = Vector2.one;
        
        public SpriteType SpriteType {
            get {
                return _spriteType;
            }
            set {
                SetType(value);
            }
        }
        
        public override SpriteFrameReference Frame {
            get {
                return _frame;
            }
            set {
                // Equal frames return early, so reassigning the current frame skips the UV, size
                // and quad rebuild.
                if(_frame == value) {
                    return;
                }
                SetFrameInternal(value);
            }
        }
        
        public Vector2 Scale {
            get {
                return _scale;
            }
            set {
                // UpdateSize must run before UpdateQuad, because the vertices are built from the
                // new _size. Without a frame there is no size to scale; SetType applies the scale.
                _scale = value;
                if(!_frame.IsNull) {
                    UpdateSize();
                }
                // size might have changed, update quad
                UpdateQuad();
            }
        }
        
        public byte MaterialIndex {
            get {
                return _materialIndex;
            }
            set {
                if(value == _materialIndex) {
                    return;
                }
                _materialIndex = value;
                // Without a type the index is only stored; SetType reads it when it picks the
                // material.
                if(_spriteType != null) {
                    SetMaterial(_spriteType.Sheet.GetMaterial(_materialIndex));
                }
            }
        }
        
        public override Point2 SizePixels {
            get {
                return _frame.IsNull ? Point2.Zero : _frame.PixelRect.Size;
            }
        }
        
        /// <summary>
        /// Size of the type's static frame in world units for the current Layer, whichever frame is
        /// showing; before a type is set it falls back to the current Size2.
        /// </summary>
        public Vector2 OriginalSize {
            get {
                if(_spriteType == null) {
                    return Size2;
                }
                return _spriteType.StaticFrame.GetSizeWorld(Layer);
            }
        }
        
        public Rect Scissors {
            get {
                return _scissors;
            }
            set {
                _scissors = value;
                UpdateQuad();
            }
        }
        
        public static bool ValidId(ref string id) {
            return !string.IsNullOrEmpty(id);
        }
        
        public override void Setup() {
            SetFlags((SpriteFlags.AssignUVs | SpriteFlags.AssignColors), true);
            base.Setup();
            if(!_frame.IsNull) {
                _mesh.uv = _frame.QuadUvs;
            }
        }
        
        
        /// <summary>
        /// Returns false for a null or empty name, a missing database or an unknown name, warning
        /// in the last two cases; returns true once the found type is applied.
        /// </summary>
        public virtual bool SetType(string type) {
            if(string.IsNullOrEmpty(type)) {
                return false;
            }
            if(SpriteDatabase.Current == null) {
                Debug.LogWarning("No SpriteDatabase is setup.");
                return false;
            }
            var spriteType = SpriteDatabase.Current.FindSprite(type);
            if(spriteType == null) {
                Debug.LogWarning("Couldn't find sprite of type \"" + type + "\"");
            }
            else { 
                SetType(spriteType);
            }
            return spriteType != null;
        }
        
        /// <summary>
        /// Throws on null. The atlas scale is set before RevertToStatic because UpdateSize
        /// multiplies by it, and Setup runs first when there is no mesh because UpdateUVs writes
        /// _mesh.uv without checking it.
        /// </summary>
        public virtual void SetType(SpriteType type) {
            if(type == null) {
                throw new System.Exception("Can't set null type.");
            }
            _spriteType = type;
            _frame = _spriteType.StaticFrame;
            SetMaterial(_spriteType.Sheet.GetMaterial(_materialIndex));
            renderer.castShadows = GetFlags(SpriteFlags.CastShadows);
            renderer.receiveShadows = GetFlags(SpriteFlags.ReceiveShadows);
            this._atlasScale = _spriteType.GetTextureSizeWorld(this.Layer);
            // now refresh, to force check of mesh instance existance
            // and switch to static frame
            if(_mesh == null) {
                Setup();
            }
            RevertToStatic();
        }
        
        public override void OnCreated(ICloneable source) {
            base.OnCreated(source);
            if(source == null) {
                return;
            }
            var sourceSprite = source as Sprite;
            if(sourceSprite != null) {
                if(sourceSprite.SpriteType != null) {
                    SetType(sourceSprite.SpriteType);
                }
            }
        }
        
        public override void Clone(ICloneable source) {
            base.Clone(source);
            
            var sourceSprite = source as Sprite;
            if(sourceSprite != null && sourceSprite.SpriteType != null) {
                SetType(sourceSprite.SpriteType);
            }
        }
        
        /// <summary>
        /// Re-applies the type already held, rebuilding material, shadow settings, atlas scale and
        /// the static frame on the copy.
        /// </summary>
        public override void OnCloned() {
            if(_spriteType != null) {
                SetType(_spriteType);
            }
        }
        
        public override void CloneProperties(ISprite other) {
            // The frame is assigned directly, so UVs, size and quad are not rebuilt here as
            // SetFrameInternal would do.
            this._frame = other.Frame;
            base.CloneProperties(other);
        }
        
        /// <summary>
        /// Scales the natural size evenly so its larger side equals max. Example: a natural size of
        /// 2 by 1 and a max of 4 give p = 2 and a size of 4 by 2.
        /// </summary>
        public void SetSize(float max) {
            float vx = _atlasScale.x * _frame.UvSize.x * _scale.x;
            float vy = _atlasScale.y * _frame.UvSize.y * _scale.y;
            float p = 1f / Mathr.Max(vx, vy) * max;
            SetSize(vx * p, vy * p);
        }
        
        public void SetMaterial(Material m) {
            renderer.sharedMaterial = m;
        }
        
        public void RevertToStatic() {
            SetFrameInternal(_spriteType.StaticFrame);
        }
        
        internal void SetFrameInternal(SpriteFrameReference f) {
            _frame = f;
            // A null frame has no sheet to read UVs or size from, so only the quad is collapsed.
            if(_frame.IsNull) {
                UpdateQuad();
                return;
            }
            
            // update uvs on new frame
            UpdateUVs();
            // new frame means new size
            UpdateSize();
            // update quad with new size and uvs
            UpdateQuad();
        }
        
        public override void UpdateAnimatedProperties() {
            if(!_frame.IsNull) {
                // the frame might have changed for animation.
                // we need to update to the new size
                // and the new texture edges coords
                UpdateUVs();
                UpdateSize();
            }
            UpdateQuad();
        }
        
        public virtual void UpdateSize() {
            // FixedSize keeps whatever size was set elsewhere. Otherwise, for example, an atlas
            // scale of 10 by 10, a frame UV size of 0.25 by 0.5 and a scale of 2 by 1 give a size
            // of 5 by 5.
            if(this.FixedSize) {
                return;
            }
            _size.x = this._atlasScale.x * _frame.UvSize.x * _scale.x;
            _size.y = this._atlasScale.y * _frame.UvSize.y * _scale.y;
        }
        
        public override void UpdateQuad() {
            if(_mesh == null) {
                return;
            }
            // if null frame, use 0 size quads
            if(_frame.IsNull) {
                // Placing all four corners at vertex 0 gives a zero-area quad while the vertex
                // array keeps its length.
                _vertices[1] = _vertices[0];
                _vertices[2] = _vertices[0];
                _vertices[3] = _vertices[0];
                _mesh.vertices = _vertices;
            }
            else {
                UpdateVertices();
            }
            _mesh.RecalculateBounds();
        }
        
        protected virtual void UpdateVertices() {
            if((_flags & SpriteFlags.UseScissors) == SpriteFlags.UseScissors) {
                // The edges are clipped by the scissors rect, so the UVs are clipped to the same
                // rect to keep the texture matching the smaller quad.
                _frame.Sheet.Frames.CalculateEdges(_frame.Index, _flags, Size2, _scissors, out this._min, out this._max);
                SpriteBase.AssignVertices(_vertices, _offset, ref this._min, ref this._max);
                _mesh.vertices = _vertices;
                if(this._uvs == null) {
                    this._uvs = new Vector2[4];
                }
                _frame.Sheet.Frames.AssignUvs(_frame.Index, _uvs, _scissors);
                _mesh.uv = _uvs;
            }
            else {
                _frame.Sheet.Frames.CalculateEdges(_frame.Index, _flags, Size2, out this._min, out this._max);
                SpriteBase.AssignVertices(_vertices, _offset, ref this._min, ref this._max);
                _mesh.vertices = _vertices;
            }
        }
        
        protected virtual void UpdateUVs() {
            // With scissors, the UVs are trimmed per frame into the reused _uvs array; otherwise
            // the frame's full quad UVs are used and _uvs is released.
            if((_flags & SpriteFlags.UseScissors) == SpriteFlags.UseScissors) {
                if(this._uvs == null) {
                    this._uvs = new Vector2[4];
                }
                _frame.Sheet.Frames.AssignUvs(_frame.Index, _uvs, _scissors);
                _mesh.uv = _uvs;
            }
            else {
                _uvs = null;
                _mesh.uv = _frame.QuadUvs;
            }
        }
        
        public override XmlNode ToXml() {
            var node = SaveBaseSettings();
            node.Name = "Sprite";
            // An untyped sprite writes an empty name, which SetType rejects when FromXml reads it
            // back.
            node.CreateAttribute("Sprite", _spriteType == null ? "" : _spriteType.Name);
            UnityXml.SetVector2(node.CreateAttribute("Scale"), this._scale);
            node.CreateAttribute("Material", this._materialIndex);
            if(GetFlags(SpriteFlags.UseScissors)) {
                node.CreateAttribute("Scissors", _scissors);
            }
            return node;
        }

        public override void FromXml(XmlNode node) {
            var attr = node.TryGetAttribute("Sprite");
            // Without a Sprite attribute nothing is read, not even the base settings.
            if(attr == null) {
                return;
            }
            
            var prop = node.TryGetAttribute("Scale");
            if(prop != null) {
                this._scale = UnityXml.GetVector2(prop); 
            }
            
            prop = node.TryGetAttribute("Material");
            if(prop != null) {
                this._materialIndex = prop.TryGetByte(0); 
            }

            prop = node.TryGetAttribute("Scissors");
            if(prop != null) {
                this._scissors = UnityXml.GetRect(prop); 
            }

            // Scale and material index are read first because SetType uses both, through
            // SetMaterial and UpdateSize.
            SetType(attr.Value);
            ReadBaseSettings(node);
        }
        
    }
}
