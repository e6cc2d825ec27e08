/*
 * Draws one quad of a SpriteMultiRenderer's shared mesh and has no mesh of its own. The renderer
 * creates each instance and calls SetParent. After that, every setter here only stores its value
 * and raises the renderer's Rebuild or RefreshColors flag, which the renderer acts on in its next
 * LateUpdate. The renderer later reads Frame, Tint, RenderEnabled and the transform back, and
 * passes the computed size in through AssignSize.
 */
using UnityEngine;
using Rapid.Unity;

namespace Rapid.Sprites
{
    [AddComponentMenu("Rapid/Sprites/Sprite Multi Instance")]
    public class SpriteMultiInstance : SpriteBase
    {
        protected SpriteFrameReference _frame;

        [SerializeField]
        protected bool visible = false;
        protected Color32 color = Color.white;

        /// <summary>
        /// Set only by SetParent; the setters and IsVisible dereference it.
        /// </summary>
        SpriteMultiRenderer _multiRenderer = null;

        public override Mesh Mesh
        {
            // Null because the vertices live in the parent renderer's combined mesh.
            get { return null; }
        }
        public override SpriteFrameReference Frame
        {
            get { return _frame; }
            set
            {
                if (_frame == value) return;
                _frame = value;
                _multiRenderer.Rebuild = true;
            }
        }

        public override Color32 Tint
        {
            get { return color; }
            set
            {
                color = value;
                _multiRenderer.RefreshColors = true;
            }
        }
        public override byte Opacity
        {
            get { return color.a; }
            set
            {
                // Only the alpha byte changes; the RGB channels of the tint stay as they were.
                color.a = value;
                _multiRenderer.RefreshColors = true;
            }
        }

        public override bool IsVisible
        {
            get { return _multiRenderer.IsVisible; }
        }

        public override bool RenderEnabled
        {
            get { return visible; }
            set
            {
                if (value == visible) return;
                visible = value;
                _multiRenderer.Rebuild = true;
            }
        }
        public override bool TryInitialize()
        {
            // True only once SetParent has linked a renderer.
            return (_multiRenderer != null);
        }

        public override void EditorInitialize()
        {
            TryInitialize();
        }
        public override void UpdateQuad()
        {
            _multiRenderer.Rebuild = true;
        }
        public override void UpdateWinding()
        {
            _multiRenderer.Rebuild = true;
        }

        public void SetParent(SpriteMultiRenderer parent)
        {
            // With AutoParent the instance becomes a child placed at the renderer's origin;
            // otherwise it stays unparented and only copies the renderer's world position.
            if (parent.AutoParent)
            {
                transform.parent = parent.transform;
                transform.localPosition = Vector2.zero;
            }
            else
            {
                transform.position = parent.transform.position;
            }
            _multiRenderer = parent;

            // This colour reset raises no flag; the tint reaches the mesh when the renderer next
            // rebuilds.
            color = parent.defaultColor;
        }

        public void AssignSize(Vector2 size)
        {
            _size = size;
        }
    }
}
