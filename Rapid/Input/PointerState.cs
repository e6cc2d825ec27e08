namespace Rapid.Input
{
    /// <summary>
    /// Values of InputPointer.State set by the GUI. Released frees the pointer; Pushed is the value
    /// a GUI control gives a pointer it takes, and Holding is the dragging value that
    /// WorldPointer.IsDragging tests (3).
    /// </summary>
    public static class PointerState
    {
        public const int Released = InputPointer.Released;
        public const int Pushed = InputPointer.GuiInteraction;
        public const int Holding = InputPointer.Dragging;
    }

    /// <summary>
    /// Values of InputPointer.State set by pointer handlers.
    /// </summary>
    public static class InputState
    {
        /// <summary>
        /// A handler claimed the pointer for the GUI (2), as MenuReceiver and ToddlerPaint set it.
        /// </summary>
        public const int Used = InputPointer.GuiInteraction;
    }
}
