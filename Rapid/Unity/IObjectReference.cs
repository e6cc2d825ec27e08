namespace Rapid.Unity
{
    /// <summary>
    /// A serializable reference that is resolved to its object at runtime.
    /// </summary>
    public interface IObjectReference
    {
    }
}
