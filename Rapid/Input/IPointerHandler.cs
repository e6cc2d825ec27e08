namespace Rapid.Input
{
    /// <summary>
    /// Receives pointers from the InputManager, which asks its registered handlers in order.
    /// </summary>
    public interface IPointerHandler
    {
        /// <summary>
        /// A handler that returns false is skipped when a pointer is offered.
        /// </summary>
        bool CanReceivePointers { get; }

        /// <summary>
        /// Returns true when the handler takes the pointer; the search stops there.
        /// </summary>
        bool AssignPointer(InputPointer pointer);

        /// <summary>
        /// Every handler is told of every released pointer, also of pointers it does not hold.
        /// </summary>
        void ReleasePointer(InputPointer pointer);
    }
}
