using System.IO;

namespace Rapid {
	/// <summary>
	/// Interface that allows a type to be read and written in binary.
	/// </summary>
	public interface IBinarySerializable {
		// Transfers the object to it's state in binary, in which the values are read.
		void ReadBytes(BinaryReader reader);
	}
}
