namespace Rapid.Input
{
    /// <summary>
    /// The port of an input device. The game pads come first, so that a game pad's value is its
    /// slot and joystick index (cast from byte); KeyboardMouse takes the slot after them. None has
    /// no slot: the device list holds one slot per value except None.
    /// </summary>
    public enum ControllerId : byte
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
        KeyboardMouse = 4,
        None = 255
    }
}
