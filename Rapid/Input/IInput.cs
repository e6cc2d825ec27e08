namespace Rapid.Input
{
    /// <summary>
    /// An input control (key or axis); InputManager keeps custom inputs by this type.
    /// </summary>
    public interface IInput
    {
    }

    /// <summary>
    /// The state of a button input.
    /// </summary>
    public enum ButtonState
    {
    }

    /// <summary>
    /// The result of evaluating an input.
    /// </summary>
    public struct InputInfo
    {
    }

    /// <summary>
    /// What is known about an input device.
    /// </summary>
    public struct InputDeviceInfo
    {
    }
}
