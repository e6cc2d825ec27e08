using System;
using Rapid.Unity;
using UnityEngine;

namespace Rapid.Sprites
{
    /// <summary>
    /// A scriptable object that identifies a sprite image to be split in a nine-grid layout.
    /// See Scale9Quad.cs for what these settings mean.
    /// </summary>
    [Serializable]
    public class Scale9Grid : ScriptableObject
    {
        /// <summary>
        /// A material with the shader that supports Scale 9 behavior.
        /// </summary>
        public Material Material;
        /// <summary>
        /// Texture whose pixel size converts Borders into uvs.
        /// </summary>
        public Texture2D Texture;
        /// <summary>
        /// Border widths in texture pixels: xMin left, xMax right, yMin bottom, yMax top; not a
        /// rectangle position.
        /// </summary>
        public Rect Borders;
    }
}
