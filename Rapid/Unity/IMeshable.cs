namespace Rapid.Unity
{
    /// <summary>
    /// An object that builds a mesh.
    /// </summary>
    public interface IMeshable
    {
    }
}
