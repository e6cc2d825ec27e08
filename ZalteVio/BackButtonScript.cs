/*
 * Pins the sprite near the right screen edge at start, and on a click plays its sound and loads
 * the first scene.
 */
using UnityEngine;

public class BackButtonScript : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
				
		var spriteWidth = transform.GetComponent<SpriteRenderer> ().bounds.size.x;
		var unitsPerPixel = Camera.main.orthographicSize * 2f / Camera.main.pixelHeight;
		transform.position = new Vector3 (Screen.width * 0.5f * unitsPerPixel -(spriteWidth*0.75f) , transform.position.y, transform.position.z);
	}
	
	void OnMouseDown()
	{
		audio.Play ();
		Application.LoadLevel (0);

	}

}
