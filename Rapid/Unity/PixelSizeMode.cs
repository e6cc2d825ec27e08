namespace Rapid.Unity
{
    /// <summary>
    /// How PixelTransformations.CalculateScale turns a size value into world units; None keeps the
    /// object's own size.
    /// </summary>
    public enum PixelSizeMode
    {
        None,
        ScaleRelative,
        ScreenRelative,
        ScreenPercent,
        AspectRelative,
        AspectClamped,
        AbsolutePixels
    }
}
