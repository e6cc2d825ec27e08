/*
 * Keeps the global runtime services going for a scene: the RTime clock, and as selected the camera
 * manager and pixel transformations. Awake and OnEnable both call Initialize, so on first load it
 * runs twice and the second clock replaces the first. Each frame the clock takes Unity's time
 * scale and ticks, and each physics step it takes the fixed delta and ticks. Disabling, destroying
 * or quitting calls the static Dispose, which clears the shared state of many subsystems, the pool
 * and resource collectors included.
 */
using UnityEngine;

using Rapid.Network;

using Rapid.Input;

namespace Rapid.Unity {
	[AddComponentMenu("Rapid/Managers/Runtime")]
	public sealed class RapidRuntime : MonoBehaviour 
	{
		public bool UsePixelTransformator = true;
		public bool UseCameraManager = true;
        public bool UseUtcTime = true;
		
		public static void Create()
		{
			// An existing runtime is initialized again in place. Otherwise a new GameObject is
			// made, and its Awake does the initializing.
			Object runtime = FindObjectOfType(typeof(RapidRuntime));
			if (runtime != null) {
				((RapidRuntime)runtime).Initialize();
				return;
			}
			GameObject go = new GameObject("[Runtime]");
			go.AddComponent<RapidRuntime>();
		}

        public static void Dispose()
        {
            RTime.Clock = null;
            InputManager.Dispose();
            NetworkExtensions.TransferStream = null;
            CameraManager.Dispose();
            PixelTransformations.Dispose();
            Rapid.Collections.UnityRandomizer.Dispose();
            Rapid.Sprites.SpriteDatabase.Dispose();
            SpriteCollector.Dispose();
            PoolCollector.Current = null;
            ResourceCollector.Dispose();
        }
		
		void Awake()
		{
			Initialize();
		}
		void OnEnable()
		{
			Initialize();
		}
		void OnDisable()
		{
			Dispose();
		}
        void OnDestroy()
        {
            Dispose();
        }
        void OnApplicationQuit()
        {
            Dispose();
        }
        void Initialize()
        {
            RTime.Clock = new Clock(UseUtcTime, true);
            if (UseCameraManager)
                CameraManager.Initialize();
            if (UsePixelTransformator)
                PixelTransformations.Initialize();
        }
		void Update()
		{
			// The clock is made again if one is missing, for example after Dispose set it to null.
			if (RTime.Clock == null)
				RTime.Clock = new Clock(UseUtcTime, true);
			// The scale is copied before FrameTick so the tick uses this frame's value.
			RTime.Clock.TimeScale = Time.timeScale;
			RTime.Clock.FrameTick();
            if (UsePixelTransformator)
                PixelTransformations.Current.Update();
		}
		void FixedUpdate()
		{
			if (RTime.Clock == null)
				RTime.Clock = new Clock(UseUtcTime, true);
			RTime.Clock.FixedDelta = Time.fixedDeltaTime;
			RTime.Clock.FixedFrameTick();
		}
	}
}
