using UnityEngine;

/// <summary>
/// Flyer that crosses leftward. A tap adds a Calamity star and makes it fall.
/// </summary>
public class CalamityScript : MonoBehaviour 
{
	/// <summary>
	/// A reference for the character animitor 
	/// </summary>
	public Animator anim2;
	/// <summary>
	/// The Audio from the falling sound
	/// </summary>
	public AudioSource FallingAudio;
	/// <summary>
	/// A bool to track if the ballon is popped
	/// </summary>
	bool Popped;
	/// <summary>
	/// Array with the sprits to change to
	/// </summary>
	public Sprite [] PoppedSPrites;
	/// <summary>
	/// The ID form the sprite to change to
	/// </summary>
	public int PoppedID;
	/// <summary>
	/// Timmer for the sprite change
	/// </summary>
	public float PoppedTimmer=0.08f;
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Popped==false)
		{
			// Moves left 1.5 units per second. The sine term is added every frame, so the bob
			// depends on frame rate.
			transform.position = new Vector3(transform.position.x-1.5f*Time.deltaTime, transform.position.y + 0.015f * Mathf.Sin (1*Time.time), transform.position.z);
		}

		if (Popped==true)
		{
			PoppedTimmer -= Time.deltaTime;
			if (PoppedTimmer<0)
			{
				// When the frames run out, the timer stays below zero, so the fall of 7 units per
				// second runs every frame.
				if (PoppedSPrites.Length > PoppedID)
				{
						gameObject.GetComponent<SpriteRenderer> ().sprite = PoppedSPrites [PoppedID];
						PoppedTimmer = 0.08f;
						PoppedID++;
						if (PoppedSPrites.Length <= PoppedID)
						{
						transform.position = new Vector3(transform.position.x-1.5f * Time.deltaTime, transform.position.y-7 * Time.deltaTime, transform.position.z);
						}
				}
				else
				{
					transform.position = new Vector3(transform.position.x-1.5f * Time.deltaTime, transform.position.y-7 * Time.deltaTime, transform.position.z);
				}
				
			}
		
		}
		}

	void OnMouseDown()
	{
		if (Popped == false)
		{
			StarCheck.PopTypeVariable = StarCheck.PopedType.Calamity;
			StarCheck.AddStar = true;
			// This tap also counts toward the 10 that spawns the next flyer.
			PlayerPrefs.SetInt ("Calamity", PlayerPrefs.GetInt ("Calamity") + 1);
			audio.Play();
			FallingAudio.Play ();
			anim2.SetBool("Triggered",true);
			Popped=true;
		}
	}

}
