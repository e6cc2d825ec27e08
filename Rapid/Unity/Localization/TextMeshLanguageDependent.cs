/*
 * Fills a TextMesh from a localized entry and refreshes it on each language change. Start records
 * the original character size and applies the current language, and later changes arrive through
 * the listener registration made in Awake. Each update can swap the font and material from the
 * current LanguageFont group, set text and scale, shrink to fit MaxWidthBound and tint.
 */
namespace Rapid.Unity.Localization
{
	using UnityEngine;
	using Rapid.Unity;

	[AddComponentMenu("Rapid/Localization/Text Mesh Language Dependent")]
	public class TextMeshLanguageDependent : LanguageListener
	{
		// Textmesh that will be modified
		protected TextMesh _textMesh;
		protected MeshRenderer _renderer;

		public string DefaultText = string.Empty;
		public string EntryID;
		protected float _originalScale = 1.0f;

		public bool FontDependent = true;
		public bool FontDependentOnly = false;
		public string FontGroup = null;

		public bool UseColor = false;
		public Color32 TextColor = new Color32(255, 255, 255, 255);

		public float MaxWidthBound = -1.0f;

		public override void CacheComponents()
		{
			base.CacheComponents();

			_textMesh = this.GetComponent<TextMesh>();
		}

		private void Start()
		{
			// Captured once so entry scales multiply the original size instead of building on each
			// other: an original of 0.1 with Scale 2 gives 0.2, and a later entry with Scale 1
			// returns to 0.1.
			_originalScale = _textMesh.characterSize;

			OnLanguageChanged();
		}

		protected virtual void OnEnable()
		{
			UpdateTextBounds();
		}

		public virtual string GetText()
		{
			return LanguageDatabase.Current.TryGetText(EntryID, DefaultText);
		}

		public virtual void UpdateText()
		{
			TextEntry entry = LanguageDatabase.Current.TryFindEntry(EntryID);

			if(entry != null)
			{
				_textMesh.characterSize = _originalScale * entry.Scale;
				_textMesh.text = entry.Content;
			}
			else
			{
				_textMesh.characterSize = _originalScale;
				_textMesh.text = DefaultText;
			}

			UpdateTextBounds();
		}

		public virtual void UpdateTextBounds()
		{
			// A bound of zero or below turns width fitting off; before the first language update
			// _renderer is null, so the call from OnEnable returns here.
			if(MaxWidthBound <= 0.0f || _renderer == null || _textMesh == null) { return; }
			
			float xSize = _renderer.bounds.size.x;

			float diff = xSize - MaxWidthBound;

			if(diff > 0.0f)
			{
				// Shrinks in proportion: bounds 12 wide with a bound of 10 scale the size by
				// 10/12.
				_textMesh.characterSize = _textMesh.characterSize * (this.MaxWidthBound / xSize);
			}
		}

		public override void OnLanguageChanged(SystemLanguage language)
		{
			OnLanguageChanged();
		}

		/// <summary>
		/// Update font, fontgroup and content
		/// </summary>
		protected virtual void OnLanguageChanged()
		{
			if(_renderer == null)
			{
				_renderer = _textMesh.GetComponent<MeshRenderer>();
			}

			if(FontDependent)
			{
				if(!FontDependentOnly)
				{
					_textMesh.text = string.Empty;
				}

				LanguageFontCollector.FontGroup group = LanguageFontCollector.Current.CurrentFont.Find(FontGroup);

				_textMesh.font = null;
				_textMesh.fontSize = group.FontSize;
				_textMesh.font = group.Font;
				_renderer.sharedMaterial = group.Font.material;
			}

			if(!FontDependentOnly)
			{
				this.UpdateText();
			}

			if(UseColor)
			{
				// In the editor outside play mode the shared material is tinted, because
				// renderer.material would create a material copy.
				if(Application.isEditor && !Application.isPlaying)
				{
					_renderer.sharedMaterial.color = TextColor;
				}
				else
				{
					_renderer.material.color = TextColor;
				}
			}
		}
	}
}
