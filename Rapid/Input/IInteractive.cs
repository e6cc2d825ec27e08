namespace Rapid.Input
{
    /// <summary>
    /// An object a pointer is assigned to. The pointer calls Release when it is reset.
    /// </summary>
    public interface IInteractive
    {
        void Release(InputPointer pointer);
    }
}
