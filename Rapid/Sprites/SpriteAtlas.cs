namespace Rapid.Sprites
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Rapid.Collections;
	using Rapid.Unity;
	using Rapid.Xml;
	using UnityEngine;
	
	/// <summary>
	/// Stores multiple XML sprite sheets and resolutions.
	/// </summary>
	[Serializable]
	public sealed class SpriteAtlas : IResource
	{
		public bool AutoLoad = true;
		
		/// <summary>
		/// Texture references.
		/// </summary>
		public List<TextureReference> Textures;
		/// <summary>
		/// Materials that utilize the atlases.
		/// </summary>
		public List<Material> Materials;
		/// <summary>
		/// Metadata of sprite coordinates. Not loaded at runtime (copied to definition).
		/// </summary>
		public TextAsset SpriteSheetXmlFile;
		/// <summary>
		/// Compressed sprite definition of this atlas.
		/// </summary>
		public TextAsset DefinitionFile;
		/// <summary>
		/// True if the compressed definition over XmlDefinition.
		/// </summary>
		public bool DefinitionIsBytes = false;
		/// <summary>
		/// True if this atlas is a tile textures instead of actual sprites.
		/// </summary>
		public bool IsTileSheet = false;
		/// <summary>
		/// Stores the current atlas resolution.
		/// </summary>
		private TextureReference _current;
		
		public SpriteAtlas()
		{
		}
		
		/// <summary>
		/// Gets the resource Id.
		/// </summary>
		public string Id
		{
			get {
				return (DefinitionFile != null) ? DefinitionFile.name : "Unknown";
			}
		}
		
		/// <summary>
		/// Gets the Resource Name.
		/// </summary>
		public string Name
		{
			get {
				return Id;
			}
		}
		
		/// <summary>
		/// Gets whether or not this atlas contains at least one texture to load.
		/// </summary>
		public bool CanLoad
		{
			get {
				// Textures must be non-null here; an unassigned list throws.
				return Textures.Count > 0;
			}
		}
		
		/// <summary>
		/// Gets the loaded Texture.
		/// </summary>
		public Texture2D MainTexture
		{
			get {
				return _current == null ? null : _current.MainTexture;
			}
			set {
				// Setting a texture with no current resolution creates or selects the first
				// texture reference so that materials have a source.
				if (_current == null) {
					Textures = Textures ?? new List<TextureReference>(2);
					if (Textures.Count == 0) {
						Textures.Add(new TextureReference());
					}
					_current = Textures[0];
				}
				_current.MainTexture = value;
				UpdateMaterials();
			}
		}
		
		/// <summary>
		/// Gets a material at a specific index.
		/// </summary>
		/// <param name="index">Index of the material to retrieve.</param>
		/// <returns>A material at the specific index.</returns>
		public Material GetMaterial(int index)
		{
			// A negative index is not caught here and fails in the list indexer instead.
			if (index >= Materials.Count) {
				throw new Exception(Name + " doesn't contain a Material with index " + index);
			}
			return (Materials.Count > 0) ? Materials[index] : null;
		}
		
		/// <summary>
		/// Reassigns all loaded materials.
		/// </summary>
		private void UpdateMaterials()
		{
			if (Materials == null) {
				return;
			}
			for (int i = 0; i < Materials.Count; i++) {
				Material mat = Materials[i];
				if (mat == null) {
					continue;
				}
				// Every non-null material is pointed at the current resolution's texture, so all
				// of them switch resolution together.
				mat.mainTexture = _current.MainTexture;
			}
		}
		
		/// <summary>
		/// Goes to a given resolution and loads it.
		/// </summary>
		/// <param name="resolutionId">Unique Id of the texture resource.</param>
		/// <returns>True if the texture resource was loaded.</returns>
		public bool LoadTexture(int resolutionId)
		{
			// The current resolution is changed even when loading fails, so a later Unload acts on
			// this entry.
			_current = Textures[resolutionId];
			if (_current == null || !_current.Load()) {
				return false;
			}
			UpdateMaterials();
			return true;
		}
		
		/// <summary>
		/// Unloads textures and places materials in an Unload state.
		/// </summary>
		public void Unload()
		{
			if (_current != null) {
				_current.Unload();
			}
		}
		
		/// <summary>
		/// Loads the sprite definition from a compressed byte stream in DefinitionFile.
		/// </summary>
		/// <returns>Read only sprite sheet.</returns>
		public SpriteSheet LoadSpriteDefinitionBytes()
		{
			SpriteSheet sheet = new SpriteSheet(this);
			// The binary definition is read from the text asset's raw bytes and must be in the
			// layout that SpriteSheet.ReadBytes expects.
			using (MemoryStream stream = new MemoryStream(DefinitionFile.bytes)) {
				stream.Position = 0L;
				using (BinaryReader reader = new BinaryReader(stream)) {
					sheet.ReadBytes(reader);
				}
			}
			return sheet;
		}
		
		/// <summary>
		/// Loads the sprite definition from a compressed byte stream in DefinitionFile.
		/// </summary>
		/// <returns>Read only sprite sheet tile.</returns>
		public SpriteTileSheet LoadTileDefinitionBytes()
		{
			SpriteTileSheet sheet = new SpriteTileSheet(this);
			using (MemoryStream stream = new MemoryStream(DefinitionFile.bytes)) {
				stream.Position = 0L;
				using (BinaryReader reader = new BinaryReader(stream)) {
					sheet.ReadBytes(reader);
				}
			}
			return sheet;
		}
		
		/// <summary>
		/// Deserializes serialized data from a stream into an Xml root.
		/// </summary>
		/// <returns>Deserialized root node.</returns>
		public XmlCollection LoadXml()
		{
			// The XML definition is also read from DefinitionFile, not from SpriteSheetXmlFile.
			if (DefinitionFile == null) {
				throw new Exception("Unable to load atlas, no xml file assigned!");
			}
			XmlCollection nodes = new XmlCollection();
			nodes.LoadData(DefinitionFile.text);
			return nodes;
		}
		
		/// <summary>Tries to load the XmlDefinition and returns the result.</summary>
		public XmlNode LoadXmlRootNode()
		{
			return LoadXml().Root;
		}
	}
}
