/*
 * Swaps the Sprite on the same object between two named types: NormalSprite at Start and on
 * release, PressedSprite when a press leaves a pointer assigned.
 */
using Rapid.Sprites;

namespace Rapid.Unity.Gui
{
	[UnityEngine.AddComponentMenu("Rapid/Gui/Sprite Button")]
	public class SpriteButton : Button
	{
		Sprite _sprite;
		public string NormalSprite;
		public string PressedSprite;

		public override void CacheComponents ()
		{
			base.CacheComponents ();
			_sprite = GetComponent<Sprite>();
		}

		void Start()
		{
			_sprite.SetType( NormalSprite );
		}

		public override void OnInput ()
		{
			base.OnInput ();
			if(_assignedInput.IsAssigned)
				_sprite.SetType(PressedSprite);
		}

		public override void Release (WorldPointer pointer)
		{
			base.Release (pointer);
			_sprite.SetType(NormalSprite);
		}
	}
}
