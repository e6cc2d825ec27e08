using System;
using UE = UnityEngine;

namespace Rapid.Input
{
    /// <summary>
    /// Represents a game pad and key mapping.
    /// </summary>
    public sealed class InputAxis : InputBase
    {
        /// <summary>
        /// Instructs the analog signal remapper to use this value as the
        /// deadzone value when remapping.
        /// </summary>
        public static float MinimumRecievingDelta = 0.2f;
        /// <summary>
        /// The input delta required to digitize an analog signal.
        /// </summary>
        public static float MinimumButtonDelta = 0.5f;

        /// <summary>
        /// The identifier of this input axis.
        /// </summary>
        private string _id = "";
        /// <summary>
        /// Is this input axis "mapped" to an actual axis?
        /// </summary>
        private bool _mapped;
        /// <summary>
        /// The index of this input axis.
        /// </summary>
		private int _axisIndex = 0;
        /// <summary>
        /// The input value on a specific frame.
        /// </summary>
		private float _value = 0.0f;
        /// <summary>
        /// The previous input value.
        /// </summary>
		private float _lastValue = 0.0f;
        /// <summary>
        /// An offset to add to input.
        /// </summary>
        private float _offset;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="controllerId">Id of the controller.</param>
        /// <param name="axisIndex">Index of the axis.</param>
        /// <param name="axisId">Id of this axis.</param>
        /// <param name="name">The name.</param>
        public InputAxis(ControllerId controllerId, int axisIndex, String axisId, String name)
            : base(name)
        {
            // The axis id and the display name are kept separately; for game pads they differ, a
            // full name and a short "AxisN" label.
            _id = axisId;
            _controller = controllerId;
            _axisIndex = axisIndex;
            // Starts every axis with no input offset; the Offset setter is the only way to change
            // it.
            Offset = 0.0f;
        }

        /// <summary>
        /// Offsets inputs.
        /// </summary>
        public float Offset { set { _offset = value; } }
    }
}
