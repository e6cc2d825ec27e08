using UnityEngine;

public class BalloonSpawner : MonoBehaviour 
{

    /// <summary>
    /// Array with the different balloons in it
    /// </summary>
    public GameObject[] Balloons;

    public GameObject Calamity;
    /// <summary>
    /// The settings for spawn speed
    /// </summary>
    public float SpawnTime;

    // Use this for initialization
    void Start () 
	{
		// Resets the flyer counter every time a scene using this script starts.
		PlayerPrefs.SetInt ("Calamity", 0);
		// The same script runs on two objects, and the name picks the role: "BalloonSpawner"
		// spawns balloons, "CalamitySpawner" watches the counter.
		if (gameObject.name == "BalloonSpawner")
		{
			Spawn();
		}
		
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		// The counter must equal exactly 10. It resets to 0 after each spawn.
		if (gameObject.name == "CalamitySpawner" && PlayerPrefs.GetInt ("Calamity") == 10) 
		{
			gameObject.audio.Play();
			Instantiate(Calamity,this.transform.position,new Quaternion(0,180,0,0));
			PlayerPrefs.SetInt("Calamity",0);
		}
	}
	/// <summary>
	/// A funciton to spawn the prefabs 
	/// </summary>
	void Spawn()
	{
		var unitsPerPixel = Camera.main.orthographicSize * 2f / Camera.main.pixelHeight;
		// Half the screen width in world units, minus a 3.5-unit margin.
		var PisisionOnX = Screen.width * 0.5f * unitsPerPixel-3.5f;
		var Choose = Random.Range (-PisisionOnX, PisisionOnX);
		// 3 units apart while the band reaches past 3 on each side, else half its half width, so an x
		// far enough from any previous spawn always exists.
		var Gap = PisisionOnX > 3f ? 3f : PisisionOnX * 0.5f;
		while (true)
		{
			// Retries until the new x is at least Gap from the previous spawn.
			if (Choose >= XOldPosition + Gap || Choose <= XOldPosition - Gap)
			{
				break;
			}
			Choose = Random.Range (-PisisionOnX, PisisionOnX);
		}
		XOldPosition = Choose;
		// Random.Range(0,9) yields 0 to 8, so Balloons needs at least nine entries.
		Instantiate( Balloons[Random.Range(0,9)],new Vector3(Choose,transform.position.y,transform.position.z),Quaternion.identity);
		// Reschedules itself, so balloons keep coming every SpawnTime seconds.
		Invoke("Spawn",SpawnTime);

	}
    /// <summary>
    /// sound for the the clap sound 
    /// </summary>
    public AudioClip Applaus;
    /// <summary>
    /// Old possiton to see that two ballons are not to close
    /// </summary>
    public float XOldPosition;

}
