/*
 * Holds the sprite sheets and tile sheets loaded from atlases, and maps each of the 32 Unity
 * layers to a camera setting. SetCameras must run first. Besides filling the layer table, it
 * creates the atlas, sheet and tile lists that LoadAtlas adds to and FindSprite searches. The
 * batch loaders check the runtime clock, then pass each usable atlas to LoadAtlas. LoadAtlas loads
 * the atlas texture at the current resolution id and parses its binary or XML definition into a
 * sprite sheet or a tile sheet. Lookups by id scan the sprite sheets in load order and return the
 * first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rapid;
using Rapid.Unity;
using Rapid.Xml;
using Rapid.Collections;

namespace Rapid.Sprites
{
	public partial class SpriteDatabase : IResourceCollection<SpriteType>
	{
		public static SpriteDatabase Current = null;
		/// <summary>
		/// Passed to SpriteAtlas.LoadTexture by LoadAtlas, so it must be set before atlases are
		/// loaded to take effect; the property exposes no getter.
		/// </summary>
		private int _resolutionId = 0;
		
		public int ResolutionId
		{
			set
			{
				_resolutionId = value;
			}
		}
		
		private List<SpriteAtlas> _spriteAtlases = null;
		
		private List<SpriteSheet> _sheets = null;
		private List<SpriteTileSheet> _tileMaps = null;
		
		/// <summary>
		/// Holds exactly 32 entries once SetCameras has run, indexed by layer number; it is null
		/// before that, so GetCameraSetting throws until then.
		/// </summary>
		private List<SpriteCameraSetting> _cameraLayerLookup = null;
		
		private IList<SpriteCameraSetting> _cameraSettings = null;
		
		public SpriteDatabase()
		{}
		
		public System.Type ResourceType
		{
			get
			{
				return ResourceDatabase.SpriteDataType;
			}
		}
		
		public SpriteType DefaultPlaceholder
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		
		public static void Dispose()
		{
			Current = null;
		}
		
		/// <summary>
		/// Compares each setting's reference camera for equality and returns the first match, or
		/// null when no setting references the camera.
		/// </summary>
		internal SpriteCameraSetting GetSetting(Camera c)
		{
			foreach (SpriteCameraSetting setting in _cameraSettings)
				if (setting.ReferenceCamera == c) return setting;
			return null;
		}
		
		public SpriteCameraSetting GetCameraSetting(int layer)
		{
			// Layers outside 0..31 fall back to layer 0; for example, layer 40 returns the layer-0
			// setting.
			return _cameraLayerLookup[(layer >= 0 && layer < 32) ? layer : 0];
		}
		
		public void SetCameras(IList<SpriteCameraSetting> cameraSettings)
		{
			// Populate a list which correlates each 'SpriteCameraSetting' given the cameras layer.
			_cameraLayerLookup = new List<SpriteCameraSetting>(32);
			// Every layer starts with its own default setting, so a layer no camera claims never
			// yields null.
			for (int i = 0; i < 32; ++i)
				_cameraLayerLookup.Add(new SpriteCameraSetting());
			
			_cameraSettings = cameraSettings;
			for (int i = 0; i < _cameraSettings.Count; ++i)
				_cameraSettings[i].UpdateScale();
			
			// When several cameras cull the same layer, the camera enumerated last wins.
			// A camera without a setting (GetSetting gives null) leaves its layers their fresh
			// default, and is warned about.
			foreach (Camera camera in Camera.allCameras)
			{
				SpriteCameraSetting settings = GetSetting(camera);
				bool found = false;
				
				for (int i = 0; i < 32; ++i)
				{
					// Bit i of the culling mask tells whether the camera renders layer i.
					if (!Mask.GetFlagAt(camera.cullingMask, i) || settings == null)
						continue;
					
					_cameraLayerLookup[i] = settings;
					found = true;
				}
				
				// A camera with no matching setting or an empty culling mask counts as not found.
				if (!found)
					Debug.LogWarning("No sprite camera settings for camera \"" + camera.name + "\"");
			}
			
			// These lists are created only here, so LoadAtlas and FindSprite depend on SetCameras
			// having run; calling it again starts with empty lists.
			_spriteAtlases = new List<SpriteAtlas>(32);
			_tileMaps = new List<SpriteTileSheet>(8);
			_sheets = new List<SpriteSheet>(32);
		}
		
		private void CheckSystems()
		{
			// A null clock means no runtime is running; in play mode one is created, while in edit
			// mode only a warning is logged.
			if (RTime.Clock == null)
			{
				if (Application.isPlaying)
				{
					RapidRuntime.Create();
					Debug.Log("Rapid runtime created.");
				}
				else
					Debug.LogWarning("No Rapid.Unity.RapidRuntime setup in scene, required for animations to work properly");
			}
		}
		
		public void LoadAtlases(IList<SpriteAtlas> spriteAtlases, bool ignoreNonAuto = false)
		{
			// Exceptions propagate, so one failing atlas stops the rest of the list from loading.
			CheckSystems();
			
			for (int i = 0; i < spriteAtlases.Count; ++i)
			{
				SpriteAtlas atlas = spriteAtlases[i];
				if (atlas == null)
					continue;
				
				if (ignoreNonAuto && !atlas.AutoLoad)
					continue;
				
				LoadAtlas(atlas);
			}
		}
		
		/// <summary>
		/// Works like LoadAtlases but swallows each atlas's exception, so later atlases still load
		/// and failures go unreported.
		/// </summary>
		public void TryLoadAtlases(IList<SpriteAtlas> spriteAtlases, bool ignoreNonAuto = false)
		{
			CheckSystems();
			
			for (int i = 0; i < spriteAtlases.Count; ++i)
			{
				SpriteAtlas atlas = spriteAtlases[i];
				if (atlas == null)
					continue;
				
				if (ignoreNonAuto && !atlas.AutoLoad)
					continue;
				
				try
				{
					LoadAtlas(atlas);
				}
				catch (Exception) {}
			}
		}
		/// <summary>
		/// This is a lazy iterator: nothing runs, not even CheckSystems, until the result is
		/// enumerated, and each atlas loads as its pair is requested. The pair's bool is true for a
		/// load error and for a null entry.
		/// </summary>
		public IEnumerable<KeyValuePair<string, bool>> TryLoadAtlasesLogged(IList<SpriteAtlas> spriteAtlases, bool ignoreNonAuto = false)
		{
			CheckSystems();
			
			for (int i = 0; i < spriteAtlases.Count; ++i)
			{
				SpriteAtlas atlas = spriteAtlases[i];
				if (atlas == null)
				{
					yield return new KeyValuePair<string, bool>("Null atlas ignored", true);
					continue;
				}
				
				if (ignoreNonAuto && !atlas.AutoLoad)
				{
					yield return new KeyValuePair<string, bool>("\"" + (atlas.DefinitionFile != null ? atlas.DefinitionFile.name : atlas.Name) + "\" is set to not auto load, and was ignored.", false);
					continue;
				}
				
				string message = "";
				bool error = false;
				try
				{
					int type = LoadAtlas(atlas);
					// LoadAtlas returns 1 for a sprite sheet and 2 for a tile sheet; any other
					// value would leave the message empty.
					if (type > 0)
						message = (type == 1 ? "Sprite Sheet" : "Tile Sheet") + " \"" + atlas.Name + "\"";
				}
				catch (Exception e)
				{
					message = e.Message;
					error = true;
				}
				
				yield return new KeyValuePair<string, bool>(message, error);
			}
		}
		
		/// <summary>
		/// Loads the atlas texture and its sprite sheet or tile sheet definition.
		/// </summary>
		public int LoadAtlas(SpriteAtlas atlas)
		{
			int type = 0;
			
			// The method either throws or returns 1 or 2.
			if (!atlas.CanLoad)
				throw new Exception("Unable to load atlas \"" + atlas.Name + "\"!");
			
			atlas.LoadTexture(_resolutionId);
			
			if (atlas.MainTexture == null)
				throw new Exception("Unable to load atlas texture \"" + atlas.Name + "\"");
			
			// The atlas is registered as soon as its texture exists, so it stays listed even if
			// reading its definition below throws.
			_spriteAtlases.Add(atlas);
			
			if (atlas.DefinitionIsBytes)
			{
				if (atlas.IsTileSheet)
				{
					_tileMaps.Add(atlas.LoadTileDefinitionBytes());
					type = 2;
				}
				else
				{
					_sheets.Add(atlas.LoadSpriteDefinitionBytes());
					type = 1;
				}
			}
			else
			{
				XmlNode root = atlas.LoadXmlRootNode();
				
				// Only a root named TileSheet becomes a tile sheet; any other root name is parsed
				// as a sprite sheet.
				if (root.Name == "TileSheet")
				{
					_tileMaps.Add(LoadSpriteTileMapXml(root, atlas));
					type = 2;
				}
				else
				{
					_sheets.Add(LoadSpriteSheetXml(root, atlas));
					type = 1;
				}
			}
			
			return type;
		}
		
		public void UnloadAtlas(SpriteAtlas atlas)
		{
			// An atlas that is not in the list is ignored.
			int index = _spriteAtlases.IndexOf(atlas);
			
			if (index < 0) return;
			
			_spriteAtlases[index].Unload();
			_spriteAtlases.RemoveAt(index);
		}
		
		internal SpriteSheet LoadSpriteSheetXml(XmlNode node, SpriteAtlas atlas)
		{
			SpriteSheet sheet = new SpriteSheet();
			sheet.SpriteAtlas = atlas;
			sheet.FromXml(node, atlas.Name);
			return sheet;
		}
		
		internal SpriteTileSheet LoadSpriteTileMapXml(XmlNode node, SpriteAtlas atlas)
		{
			SpriteTileSheet tileMap = new SpriteTileSheet();
			tileMap.SpriteAtlas = atlas;
			tileMap.FromXml(node, atlas.Name);
			return tileMap;
		}
		
		public SpriteType FindSprite(string id)
		{
			// In the editor, the resource collector gets one chance to initialise the database;
			// the recursive call runs only if that created the sheets, so it cannot loop.
			// Otherwise the call throws.
			if (_sheets == null)
			{
				if (UnityEngine.Application.isEditor)
				{
					Rapid.Unity.ResourceCollector.CheckInitialized();
					if (_sheets != null)
						return FindSprite(id);
				}
				throw new Exception("SpriteDatabase is not initialized.");
			}
			
			// Sheets are searched in load order, so a duplicate id resolves to the sheet loaded
			// first; tile sheets are not searched.
			for (int i = 0; i < _sheets.Count; ++i)
			{
				SpriteType item = _sheets[i].FindSpriteType(id);
				if (item != null)
					return item;
			}
			return null;
		}
		
		#region "IResourceSet"
		/// <summary>
		/// Unlike TryFind, this throws on a null or empty id and on a missing sprite.
		/// </summary>
		public SpriteType Find(string id)
		{
			if (string.IsNullOrEmpty(id))
				throw new Exception("Null id string.");
			
			SpriteType sprite = FindSprite(id);
			
			if (sprite == null)
				throw new Exception("Couldn't find sprite \"" + id + "\"");
			
			return sprite;
		}
		
		public SpriteType TryFind(string id)
		{
			return FindSprite(id);
		}
		
		public string GetId(SpriteType resource)
		{
			return resource.Id;
		}
		
		public object TryFindResource(string id)
		{
			return FindSprite(id);
		}
		
		public string GetId(object resource)
		{
			// A resource that is not a SpriteType casts to null, so reading Id then throws.
			return (resource as SpriteType).Id;
		}
		#endregion

		#region "ICollection"
		public bool Contains(SpriteType item)
		{
			return Find(item.Name) == item;
		}

		public int Count
		{
			get
			{
				// Counts sprite types across sprite sheets only; tile sheets add nothing.
				int count = 0;
				for (int s = 0; s < _sheets.Count; ++s)
					count += _sheets[s].SpriteTypes.Count;
				return count;
			}
		}

		public bool IsReadOnly
		{
			get { return false; }
		}
		#endregion
	}
}
