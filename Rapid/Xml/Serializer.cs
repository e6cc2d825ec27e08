using System;
using System.Collections.Generic;

namespace Rapid.Xml {
	/// <summary>
	/// Base of the serializers: options, the member attribute filter, the objects visited in one
	/// run and the collected errors.
	/// </summary>
	public abstract class Serializer {
		#region Variables
		protected SerializerOptions _options;
		// Name of the data being read, for error messages.
		protected string _source = String.Empty;
		protected bool _knownSource;
		// Reading a state save: members use their save names and save optionality.
		protected bool _save;
		// Attributes that mark the members to serialize; null for none.
		protected List<Type> _attributes;
		protected IEnumerable<Type> _defaultAttributes = SerializationTools.DefaultAttributes;
		// Objects being written in this run (the chain down to the current one), by reference.
		protected HashSet<object> _serializedObjects = new HashSet<object>(ReferenceEqualityComparer.Instance);
		protected List<Exception> _collectedErrors = new List<Exception>();
		#endregion
		#region Properties
		/// <summary>Errors are thrown.</summary>
		public bool ThrowErrors {
			get { return (_options & SerializerOptions.ThrowErrors) != 0; }
		}
		/// <summary>Errors are thrown or collected.</summary>
		public bool UseErrors {
			get { return (_options & (SerializerOptions.ThrowErrors | SerializerOptions.CollectErrors)) != 0; }
		}
		public bool IncludeDefaultAttributes {
			get { return (_options & SerializerOptions.IncludeDefaultAttributes) != 0; }
			set { SetOption(SerializerOptions.IncludeDefaultAttributes, value); }
		}
		public bool SerializeAllPublicMembers {
			get { return (_options & SerializerOptions.SerializeAllPublic) != 0; }
			set { SetOption(SerializerOptions.SerializeAllPublic, value); }
		}
		#endregion
		#region Methods
		private void SetOption(SerializerOptions option, bool on) {
			_options = on ? (_options | option) : (_options & ~option);
		}
		public void SetSource(string source) {
			_source = source ?? String.Empty;
			_knownSource = _source.Length > 0;
		}
		public void SetAttributes(IEnumerable<Type> attributes) {
			_attributes = (attributes != null) ? new List<Type>(attributes) : null;
		}
		public void ClearSerializedList() {
			_serializedObjects.Clear();
		}
		#endregion
	}
}
