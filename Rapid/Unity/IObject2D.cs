using UnityEngine;

namespace Rapid.Unity
{
    /// <summary>
    /// An object with a 2D size.
    /// </summary>
    public interface IObject2D
    {
        Vector2 Size2 { get; set; }
        float Width { get; }
        float Height { get; }
    }
}
