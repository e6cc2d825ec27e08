/*
 * Animated sprite that keeps its type as a serialized id string, together with a tint and an
 * auto-play animation index, so it can rebuild itself from those fields. Awake resolves the id
 * when it is non-empty, applies the tint and refreshes size and quad. OnEnable retries when no
 * type is loaded, and Start plays the auto-play index. Both SetType overrides write the id back,
 * so it follows whichever type is applied. ToXml writes the id in place of the type name and adds
 * PlayOnAwake, which FromXml reads back.
 */
namespace Rapid.Sprites {
    using UnityEngine;
    using Rapid;
    using Rapid.Unity;
    using Rapid.Xml;
    
    [AddComponentMenu("Rapid/Sprites/Sprite Animated Edit")]
    public class SpriteAnimatedEdit : SpriteAnimated {
        [SerializeField]
        [HideInInspector]
        public string SpriteTypeId = "";
        
        [SerializeField]
        [HideInInspector]
        protected Color32 _tint = Color.white;
        
        [SerializeField]
        [HideInInspector]
        protected int _autoPlay = -1;
        
        public override Color32 Tint {
            get {
                return _tint;
            }
            set {
                _tint = value;
                // The copy in _tint is what the getter and Opacity read; the base setter receives
                // the same value.
                base.Tint = _tint;
            }
        }
        
        public override byte Opacity {
            get {
                return _tint.a;
            }
            set {
                _tint.a = value;
                // Goes through Tint so the new alpha reaches the base as well.
                Tint = _tint;
            }
        }
        
        /// <summary>
        /// Sets this animation to automatically play at awake.
        /// </summary>
        /// <value>The play index on awake.</value>
        public int PlayOnAwake {
            get {
                return _autoPlay;
            }
            set {
                _autoPlay = value;
            }
        }
        
        protected override void Awake() {
            base.Awake();
            if(ValidId(ref SpriteTypeId)) {
                Initialize();
            }
            Tint = _tint;
            if(_spriteType != null) {
                UpdateSize();
                // anchors might have changed, so update
                UpdateQuad();
            }
            // SetType leaves the component disabled, and the engine calls Start only on an
            // enabled one, so an auto play enables it.
            if(_autoPlay >= 0) enabled = true;
        }
        
        private void Start() {
            // Needs a type from Awake or OnEnable; otherwise nothing plays.
            if(_autoPlay >= 0 && _spriteType != null) {
                PlayAnim(_autoPlay);
            }
        }
        
        private void OnEnable() {
            if(_spriteType == null) {
                TryInitialize();
            }
        }
        
        /// <summary>
        /// Only resolves SpriteTypeId and skips the base version, so no animation starts here;
        /// returns false for an empty or unknown id.
        /// </summary>
        public override bool TryInitialize() {
            return SetType(SpriteTypeId);
        }
        
        /// <summary>
        /// Setups the sprite to use the specified type.
        /// </summary>
        public void Initialize() {
            if(ValidId(ref SpriteTypeId)) {
                // Sprite.SetType(string) is called non-virtually, and it reaches the SpriteType
                // overload below, which rewrites SpriteTypeId from type.Id.
                base.SetType(SpriteTypeId);
            }
        }
        
        /// <summary>
        /// Sets the sprite type.
        /// </summary>
        /// <param name="type">Type.</param>
        public override bool SetType(string type) {
            // The id is stored before the lookup, so it is kept even when no type is found.
            this.SpriteTypeId = type;
            return base.SetType(type);
        }
        
        /// <summary>
        /// Sets the sprite type.
        /// </summary>
        /// <param name="type">Type.</param>
        /// 
        public override void SetType(SpriteType type) {
            if(type != null) {
                SpriteTypeId = type.Id;
            }
            base.SetType(type);
        }
        
        /// <summary>
        /// Clone the specified other.
        /// </summary>
        /// <param name="other">Other.</param>
        public override void Clone(ICloneable other) {
            // From another edit component, the id is copied and its loaded type reused, or the
            // type is resolved from the id when it has none. From a plain Sprite, the type name is
            // stored first and then replaced by type.Id inside SetType.
            var otherEdit = other as SpriteAnimatedEdit;
            if(otherEdit != null) {
                SpriteTypeId = otherEdit.SpriteTypeId;
                if(otherEdit.SpriteType != null) {
                    SetType(otherEdit.SpriteType);
                }
                else {
                    Initialize();
                }
            }
            else {
                var otherSprite = other as Sprite;
                if(otherSprite != null && otherSprite.SpriteType != null) {
                    SpriteTypeId = otherSprite.SpriteType.Name;
                    SetType(otherSprite.SpriteType);
                }
            }
        }
        
        /// <summary>
        /// Left empty so the type is not applied a second time after cloning, as Sprite.OnCloned
        /// would do.
        /// </summary>
        public override void OnCloned() {
            
        }
        
        public override XmlNode ToXml() {
            var node = base.ToXml();
            node.Name = "SpriteAnimatedEdit";
            // Replaces the type name written by the base with the stored id.
            node.GetAttribute("Sprite").Values.Clear();
            node.GetAttribute("Sprite").Add(SpriteTypeId);
            node.CreateAttribute("PlayOnAwake", _autoPlay);
            return node;
        }
        
        public override void FromXml(XmlNode node) {
            // The base resolves the Sprite attribute through SetType(string), which also stores it
            // as SpriteTypeId.
            base.FromXml(node);
            // Reads the PlayOnAwake attribute that ToXml writes.
            _autoPlay = node.TryGetAttributeValue("PlayOnAwake", -1);
        }
    }
}
