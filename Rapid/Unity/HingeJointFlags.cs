namespace Rapid.Unity
{
    /// <summary>
    /// Settings of a hinge joint read from xml.
    /// </summary>
    [System.Flags]
    public enum HingeJointFlags
    {
        Default = 0
    }
}
