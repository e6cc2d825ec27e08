/*
 * Caches the Animation component that RequireComponent guarantees, on Awake.
 */
using UnityEngine;

[RequireComponent (typeof (Animation))]
public class AnimationController : MonoBehaviour {
	
	Animation anim;
	
	void Awake() {
		
		anim = GetComponent<Animation>();
		
	}
}
