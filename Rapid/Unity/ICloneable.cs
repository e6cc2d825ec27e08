namespace Rapid.Unity
{
    /// <summary>
    /// A component whose values are copied from its source when its object is cloned.
    /// </summary>
    public interface ICloneable
    {
        void OnCreated(ICloneable source);
        void Clone(ICloneable source);
        void OnCloned();
    }
}
