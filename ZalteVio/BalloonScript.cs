using UnityEngine;

/// <summary>
/// Rising balloon. A tap reports its character to StarCheck, then pop frames play before the object
/// destroys itself.
/// </summary>
public class BalloonScript : MonoBehaviour 
{

	/// <summary>
	/// Rotater value form the ballon rotation
	/// </summary>
	float Rotater;
	/// <summary>
	/// Bool to float the ballon 
	/// </summary>
	public bool FloatUp=true;
	/// <summary>
	/// If the balloon pops set it ture 
	/// </summary>
	bool Popped;
	/// <summary>
	/// sprits to play while the ballon is poped
	/// </summary>
	public Sprite [] PoppedSPrites;
	/// <summary>
	/// Getting form the sprit list to play correcialary
	/// </summary>
	public int PoppedID;

	public float PoppedTimmer=0.08f;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		Rotater += 1.5f * Time.deltaTime;
		// Sways up to 5 degrees each way. Rotater grows 1.5 per second, so one sway cycle lasts
		// about 4.2 s.
		transform.rotation = Quaternion.Euler (0, 0, Mathf.Sin (Rotater)*5);

		if (FloatUp==true)
		{
			// Rises 2 units per second while z falls by 0.25 per second.
			transform.position = new Vector3(transform.position.x, transform.position.y+2* Time.deltaTime, transform.position.z - 0.25f*Time.deltaTime);
		}

		if (Popped==true)
			{
			PoppedTimmer -= Time.deltaTime;
				// Frames advance every 0.08 s. An empty PoppedSPrites destroys the balloon at the
				// first step.
				if (PoppedTimmer < 0)
				{
					if (PoppedSPrites.Length > PoppedID)
					{
						gameObject.GetComponent<SpriteRenderer> ().sprite = PoppedSPrites [PoppedID];
						PoppedTimmer = 0.08f;
						PoppedID++;
						if (PoppedSPrites.Length <= PoppedID)
						{
							Destroy (gameObject);
						}
					} 
					else
					{
						Destroy (gameObject);
				}

				}

			}

	}
	/// <summary>
	/// Catch the tap on the screen to pop the balloon
	/// </summary>
	void OnMouseDown()
	{
		// Popped blocks repeated taps from counting the same balloon twice.
		if (FloatUp==true&&Popped==false)
		{
			// Matched by instance name, which Instantiate forms as the prefab name plus "(Clone)".
			// A renamed prefab falls through to Calamity.
			if("TillyBalloonPrefab(Clone)"==gameObject.name)
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Tilly;
			}
			else if ("CalamityBalloonPrefab(Clone)" == gameObject.name)
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Calamity; 
			}
			else if ("CindyBalloonPrefab(Clone)" == gameObject.name)
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Cindy;
			}
			else if ("FionaBalloonPrefab(Clone)" == gameObject.name) 
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Fiona; 
			}
			else if ("HarryBalloonPrefab(Clone)" == gameObject.name)
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Harry;
			}
			else if ("HectorBalloonPrefab(Clone)"== gameObject.name) 
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Hector;
			}
			else if ("PaulieBalloonPrefab(Clone)"==gameObject.name) 
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Paulie;
			}
			else if ("TommyBalloonPrefab(Clone)"==gameObject.name) 
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Tommy;
			}
			else if ("WheelieBalloonPrefab(Clone)"==gameObject.name) 
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Wheelie;
			}
			else
			{
				StarCheck.PopTypeVariable = StarCheck.PopedType.Calamity;
			}
			// Only one star can be pending. Two pops before StarCheck's next Update count as one.
			StarCheck.AddStar = true;
			audio.Play ();
			Popped = true;

			// BalloonSpawner watches this counter and spawns the Calamity flyer when it reaches
			// 10.
			PlayerPrefs.SetInt("Calamity",PlayerPrefs.GetInt("Calamity")+1);

		}
	}
}
