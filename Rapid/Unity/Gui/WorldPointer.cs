/*
 * Pairs an input pointer with a camera and tracks the pointer's world position, so Delta gives the
 * world movement between two Update calls. As a struct, each copy tracks its own positions, so
 * Update and the resets act only on the instance they are called on.
 */
using UnityEngine;
namespace Rapid.Unity.Gui
{
	public struct WorldPointer
	{
		public Rapid.Input.InputPointer Pointer;
		public Camera Camera;
		public Vector2 WorldPosition;
		Vector2 _lastPosition;

		public WorldPointer(Rapid.Input.InputPointer pointer, Camera camera)
		{
			Pointer = pointer;
			Camera = camera;
			// Both positions start out equal, so Delta is zero until the first Update. Without a
			// camera both are zero.
			_lastPosition = WorldPosition = camera == null ? Vector2.zero : (Vector2)camera.ScreenToWorldPoint(pointer.ScreenPosition);
		}

		public Vector2 Delta
		{
			get{ return WorldPosition - _lastPosition; }
		}
		
		public bool IsAssigned
		{
			get{ return Pointer != null;}
		}
		
		public bool IsActive
		{
			// Released means the pointer is no longer active, and Holding means it is dragging.
			get{ return Pointer != null && Pointer.State != Rapid.Input.PointerState.Released;}
		}
		
		public bool IsDragging
		{
			get{ return Pointer != null && Pointer.State == Rapid.Input.PointerState.Holding;}
		}
		
		public void SetState(int state)
		{
			if(Pointer != null)
				Pointer.State = state;
		}
		
		public void Update()
		{
			// Without a camera or a pointer both positions stay as they are.
			if(Camera == null || Pointer == null)
				return;
			_lastPosition = WorldPosition;
			WorldPosition = (Vector2)Camera.ScreenToWorldPoint(Pointer.ScreenPosition);
		}

		/// <summary>
		/// Release also clears the pointer's assigned object and resets the pointer. Reset and
		/// ResetDelta only touch this struct. All three leave Delta at zero.
		/// </summary>
		public void Release()
		{
			if(Pointer != null)
			{
				Pointer.AssignedObject = null;
				Pointer.Reset( );
			}
			_lastPosition = WorldPosition;
			Pointer = null;
		}
		public void Reset()
		{
			_lastPosition = WorldPosition;
			Pointer = null;
		}
		public void ResetDelta()
		{
			_lastPosition = WorldPosition;
		}
	}
}
