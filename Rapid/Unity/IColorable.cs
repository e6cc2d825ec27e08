using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// An object with a tint color.
    /// </summary>
    public interface IColorable
    {
        Color32 Tint { get; set; }
    }
}
