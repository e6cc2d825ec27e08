using UE = UnityEngine;

namespace Rapid.Input
{
    /// <summary>
    /// The base class for input controls.
    /// </summary>
    public abstract class InputBase : IInput
    {
        /// <summary>
        /// The button state of this instance.
        /// </summary>
        protected ButtonState _state;
        /// <summary>
        /// The name of the input instance.
        /// </summary>
        private string _name;
        /// <summary>
        /// The frame when the input instance was last sampled.
        /// </summary>
        protected int _sampledFrame = -1;
        /// <summary>
        /// When was this key last time pressed?
        /// </summary>
        protected double _lastTimePressed = double.MinValue;
        /// <summary>
        /// The identifier of the controller.
        /// </summary>
        protected ControllerId _controller = ControllerId.None;
        /// <summary>
        /// Constructor.
        /// </summary>
        protected InputBase(string name)
        {
            // -1 marks the input as never sampled, since no real frame number is negative.
            _name = name;
            // Repeats the field initializer, so the never-sampled state holds whatever the field
            // default is set to.
            _sampledFrame = -1;
        }

        /// <summary>
        /// Set the name of the input.
        /// </summary>
        /// <param name="value">The name of the control</param>
        public string Name { set { _name = value; } }

#region IInput Members
        /// <summary>
        /// The input evaluation result.
        /// </summary>
        private InputInfo _evalResult;
        /// <summary>
        /// The tag attached to this input.
        /// </summary>
        private object _tag;
#endregion
    }
}
