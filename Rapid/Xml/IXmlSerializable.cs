namespace Rapid.Xml {
	/// <summary>
	/// Provides an explicit way of serializing the data when it is written to an xml file.
	/// </summary>
	public interface IXmlSerializable {
		/// <summary>
		/// FromXml and ToXml give a type explicit control of its xml.
		/// </summary>
		void FromXml(XmlNode node);
		XmlNode ToXml();
		/// <summary>
		/// DeserializeInternal calls this after all fields and properties are filled.
		/// </summary>
		void Deserialized();
	}
}
