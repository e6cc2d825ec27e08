namespace Rapid.Sprites
{
/// <summary>
/// A component that renders one sprite quad (SpriteBase and its subclasses).
/// </summary>
public interface ISpriteQuad
{
}
}
