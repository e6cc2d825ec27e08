namespace Rapid.Sprites
{
	using System.Collections.Generic;
	using Rapid.Unity;
	using UnityEngine;
	
	/// <summary>
	/// Updates the animated sprites of this object while its Animation component plays.
	/// </summary>
	[AddComponentMenu("Rapid/Sprites/Sprite Animator")]
	public class SpriteAnimator : MonoExtended
	{
		/// <summary>INTERNAL Caches the AnimatedSprites in this object.</summary>
		private List<SpriteAnimated> _sprites;
		/// <summary>INTERNAL Cached animation controller.</summary>
		private UnityEngine.Animation _animator;
		
		/// <summary>Gets the cached UnityEngine Animation object attached to this gameObject.</summary>
		public new Animation animation
		{
			get {
				return _animator;
			}
		}
		/// <summary>Gets a list of animated sprites cached in this gameObject and its children.</summary>
		public List<SpriteAnimated> Sprites
		{
			get {
				return _sprites;
			}
		}
		
		/// <summary>
		/// Caches components.
		/// </summary>
		public override void CacheComponents()
		{
			base.CacheComponents();
			_animator = GetComponent<Animation>();
			_sprites = _sprites ?? new List<SpriteAnimated>();
			_sprites.Clear();
			// The list is cleared and refilled in place, so callers holding Sprites see the new
			// contents.
			_sprites.AddRange(gameObject.GetComponentsRecursive<SpriteAnimated>());
			if (Application.isEditor) {
				foreach (SpriteAnimated sprite in _sprites) {
					sprite.EditorInitialize();
				}
			}
			// Without an Animation component Update would dereference null, so the component
			// disables itself.
			if (_animator == null) {
				enabled = false;
			}
		}
		
		public void EditorInitialize()
		{
			CacheComponents();
		}
		
		/// <summary>
		/// If the animator isn't cached, this will cache components.
		/// </summary>
		public void CheckInitialized()
		{
			_animator = _animator ?? GetComponent<Animation>();
			// An empty sprite list also forces a full recache, so an object with no animated
			// sprites recaches on every call.
			if (_sprites == null || _sprites.Count == 0) {
				CacheComponents();
			}
		}
		
		/// <summary>
		/// Applies animations and updates changed sprites.
		/// </summary>
		void Update()
		{
			// Sprites are only pushed while the Animation is both enabled and playing;
			// UpdateAnimatedProperties can be called directly to force it.
			if (!_animator.enabled || !_animator.isPlaying) {
				return;
			}
			UpdateAnimatedProperties();
		}
		
		/// <summary>
		/// Applies animations and updates changed sprites.
		/// </summary>
		public void UpdateAnimatedProperties()
		{
			foreach (SpriteAnimated sprite in _sprites) {
				sprite.UpdateAnimatedProperties();
			}
		}
	}
}
