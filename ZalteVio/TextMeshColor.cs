/*
 * Keeps a renderer's material color in step with the TextColor field and exposes it as a tint, a
 * byte opacity and a fractional opacity.
 */
using UnityEngine;
using Rapid;
using Rapid.Sprites;
using Rapid.Unity;
using Rapid.Unity.Behaviours;
using Rapid.Unity.Gui;
using Rapid.Xml;

namespace ZalteVio
{
    public class TextMeshColor : MonoExtended, IColorable
    {
        public Color32 Tint
        {
            get
            {
                return renderer.material.color;
            }
            set
            {
                this.TextColor = value;
                UpdateColor();
            }
        }

        
        public byte Opacity
        {
            get
            {
                // Truncates: an alpha of 0.5 reads as 127.
                return (byte)(renderer.material.color.a * 255f);
            }
            set
            {
                this.TextColor = renderer.material.color;
                // The byte is scaled to 0 to 1, so 128 becomes about 0.502; the other channels
                // come from the current material color.
                this.TextColor.a =  value / 255f;
                UpdateColor();
            }
        }

        
        public float OpacityPercent
        {
            get
            {
                return renderer.material.color.a;
            }
            set
            {
                this.TextColor = renderer.material.color;
                this.TextColor.a = value ;
                UpdateColor();
            }
        }

        public Color TextColor;

        protected override void Awake()
        {
            base.Awake();
            UpdateColor();
        }

        private void OnEnable()
        {
            UpdateColor();
        }

        
        public void UpdateColor()
        {
            if (renderer == null)
            {
                return;
            }
            // In the editor outside play mode it writes the shared material, which changes every
            // renderer using it; in play it writes this renderer's own material instance.
            if (Application.isEditor == true && Application.isPlaying == false)
            {
                renderer.sharedMaterial.color = TextColor;
                
            }
            else
            {
                renderer.material.color = TextColor;
            }
        }
    }
}
