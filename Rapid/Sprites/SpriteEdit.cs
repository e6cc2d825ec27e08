/*
 * A sprite that keeps its type id, size and tint in serialized fields, so they persist in edit
 * mode and in saved scenes, and replays them into the base sprite when it wakes. Awake resolves
 * the saved id, restores a fixed size, reapplies the tint and rebuilds size and quad; OnEnable
 * retries the lookup if no type was found. The property setters and SetType write the serialized
 * copy first and then forward to the base, which keeps the two in step.
 */
using System;
using UnityEngine;
using Rapid;
using Rapid.Unity;

namespace Rapid.Sprites
{
	/// <summary>
	/// A sprite edit component is a component workable in edit mode in Unity3d.
	/// </summary>
	[AddComponentMenu("Rapid/Sprites/Sprite Edit")]
	public class SpriteEdit : Sprite
	{
		/// <summary>
		/// Serialized copy of the size, copied into the base _size on Awake for fixed-size sprites
		/// and in EditorInitialize.
		/// </summary>
		[SerializeField, HideInInspector]
		protected Vector2 Size = Vector2.one;
		
		[SerializeField, HideInInspector]
		public string spriteTypeID = "";
		
		[SerializeField, HideInInspector]
		protected Color32 _tint = SpriteQuad.White();
		public override Color32 Tint
		{
			get
			{
				return _tint;
			}
			set
			{
				_tint = value;
				// The base setter runs after the value is stored, so the rendered tint follows the
				// saved one.
				base.Tint = _tint;
			}
		}
		
		public override byte Opacity
		{
			get
			{
				return _tint.a;
			}
			set
			{
				_tint.a = value;
				// Opacity is stored as the alpha of the saved tint.
				base.Opacity = value;
			}
		}
		
		public override Vector2 Size2
		{
			get
			{
				return Size;
			}
			set
			{
				Size = value;
				base.Size2 = value;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			// Load saved ID.
			if (ValidId(ref spriteTypeID))
				Initialize();
			
			// If set to fixed size, lock it.
			if (GetFlags(SpriteFlags.FixedSize))
				_size = Size;
			
			// Assigning the saved tint through the setter forwards it to base.Tint.
			Tint = _tint;
			
			// If type is found, at this point set it up as one would.
			if (_spriteType != null)
			{
				UpdateSize();
				UpdateQuad();
			}
		}
		
		private void OnEnable()
		{
			if (_spriteType == null)
				TryInitialize();
		}
		
		public void Initialize()
		{
			SetType(spriteTypeID);
		}
		
		public override void SetType(SpriteType type)
		{
			// A null type keeps the previous id, so a later Initialize can still look it up.
			if (type != null)
				spriteTypeID = type.Id;
			
			base.SetType(type);
		}
		
		public override void UpdateSize()
		{
			// A fixed size is never recomputed; otherwise the size the base computes is saved back
			// into Size.
			if (FixedSize) return;
			
			base.UpdateSize();
			Size = _size;
		}
		
		public override void EditorInitialize()
		{
			// The saved size is copied in before the base initialisation runs, so that step works
			// from the serialized value.
			_size = Size;
			base.EditorInitialize();
		}
		
		public override void Clone(Rapid.Unity.ICloneable other)
		{
			// Try as edit version.
			CloneProperties(other as ISprite);
			// A SpriteEdit source supplies its id and either its resolved type or, failing that, a
			// lookup by the copied id; the method then returns without trying the plain-sprite
			// path.
			SpriteEdit spriteEdit = other as SpriteEdit;
			if (spriteEdit != null)
			{
				spriteTypeID = spriteEdit.spriteTypeID;
				
				if (spriteEdit.SpriteType != null)
					SetType(spriteEdit.SpriteType);
				
				// Attempt a load of sprite.
				else if (ValidId(ref spriteTypeID))
					Initialize();
				
				return;
			}
			
			// Try as normal version.
			Sprite sprite = other as Sprite;
			if (sprite!= null && sprite.SpriteType != null)
			{
				// For a plain sprite, the id is taken from the type's Name.
				spriteTypeID = sprite.SpriteType.Name;
				
				if (ValidId(ref spriteTypeID))
					SetType(sprite.SpriteType);
			}
		}
		
		public override void OnCloned()
		{}
		
		public override Rapid.Xml.XmlNode ToXml()
		{
			Rapid.Xml.XmlNode node = base.ToXml();
			node.Name = "SpriteEdit";
			
			// The Sprite attribute written by the base is replaced with the saved id.
			Rapid.Xml.XmlAttribute attr = node.GetAttribute("Sprite");
			attr.Values.Clear();
			attr.Add(spriteTypeID);
			
			return node;
		}
		
		public override void FromXml(Rapid.Xml.XmlNode node)
		{
			base.FromXml(node);
			
			Size = Size2;
		}
	}
}
