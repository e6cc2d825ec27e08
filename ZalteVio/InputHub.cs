/*
 * Owns one InputManager: Awake builds it and registers AppHandle's IPointerHandler, Update and
 * LateUpdate pump it, and quitting clears Current and disposes it.
 */
using UnityEngine;
using Rapid;
using Rapid.Input;
using Rapid.Unity;

namespace ZalteVio
{
	public class InputHub : MonoExtended
	{
		public static InputHub Current;
		
		public GameObject AppHandle;
		private InputManager _inputManager;

		public InputManager Manager { get { return _inputManager; } }
		
		protected override void Awake()
		{
			base.Awake ();
			
			Current = this;

			_inputManager = new InputManager(true, 0, true);

			// Access add to hit list for callbacks
			_inputManager.Register(AppHandle.GetInheritedType<IPointerHandler>());

		}
		
		void Update()
		{
			_inputManager.Update();
		}
		
		void LateUpdate()
		{
			_inputManager.LateUpdate();
		}
		
		void OnApplicationQuit()
		{
			Current = null;
			
			// Dispose is called on the InputManager type, not on the instance, which is then
			// dropped.
			InputManager.Dispose();
			_inputManager = null;
		}
	}
}
