using UnityEngine;

/// <summary>
/// Needs a trigger collider on this object.
/// </summary>
public class DestroyerScript : MonoBehaviour 
{

	/// <summary>
	/// A script to destry a component or prefab from the world
	/// </summary>
	/// <param name="Obj">The Prefab to be destroyed </param>
	void OnTriggerEnter(Collider Obj)
	{
		// Destroys whatever enters the trigger, whether a balloon, the flyer or anything else.
		Destroy (Obj.gameObject);
	}
}
