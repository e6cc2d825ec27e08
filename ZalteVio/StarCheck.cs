using UnityEngine;

/// <summary>
/// Fills up to ten star slots, one per pop, using the popped character's sprite. Ten stars start
/// the celebration.
/// </summary>
public class StarCheck : MonoBehaviour 
{
    /// <summary>
    /// referenc to the particel effect in the scene
    /// </summary>
    public GameObject Game, ParticelEffect; 

    /// <summary>
    /// The order here indexes SpriteList, so reordering the values changes which sprite each
    /// character shows.
    /// </summary>
    public enum PopedType
	{
		Calamity,
		Cindy,
		Fiona,
		Harry,
		Hector,
		Paulie,
		Tilly,
		Tommy,
		Wheelie,
    };

    public Sprite[] SpriteList;

	public static PopedType PopTypeVariable = PopedType.Calamity;

    /// <summary>
    /// a list with the prefabs
    /// </summary>
	public GameObject [] ChildeList;

	/// <summary>
	/// A check i a particel effect is being used 
	/// </summary>
	public bool showParticel;
	/// <summary>
	/// the current value of the lerp
	/// </summary>
	public float LerpValue;
	/// <summary>
	/// The direction the particel is traveling 
	/// </summary>
	public bool Randombool;
	/// <summary>
	/// The amount of times it is going back and forwards in the lerp 
	/// </summary>
	public int counter;
	/// <summary>
	/// Checks if a star has to be added to the counter 
	/// </summary>
	public static bool AddStar;
    /// <summary>
    /// The sound object when the swan prefab is spawned
    /// </summary>
    public GameObject Applause;
    /// <summary>
    /// The amount of starts poppedimformation 
    /// </summary>
    public int BalloonPoped;
    void Start()
    {
        BalloonPoped = 0;
        var spriteWidth = transform.GetComponent<SpriteRenderer>().bounds.size.x;
        var unitsPerPixel = Camera.main.orthographicSize * 2f / Camera.main.pixelHeight;

        transform.position = new Vector3(spriteWidth * unitsPerPixel, transform.position.y, transform.position.z);
        // Puts the star row at the left screen edge, half a sprite width inside it.
        transform.position = new Vector3(-(Screen.width * 0.5f * unitsPerPixel) + spriteWidth * 0.5f, transform.position.y, transform.position.z);
    }

    // Update is called once per frame
    void Update()
    {

		if (showParticel)
		{
			// Celebration: the particle sweeps between slot 0 and slot 9, and stops after five
			// half-sweeps.
			if (counter >= 5) 
			{
				ParticelEffect.particleSystem.Stop();
				showParticel = false;
				counter = 0;
				if (BalloonPoped==0)
				{
				for (int i = 0; i < ChildeList.Length; i++) 
				{
					ChildeList[i].SetActive(false);
				}
				}
			}
			if (!Randombool)

				LerpValue += Time.deltaTime;
				else
				LerpValue -= Time.deltaTime;

				if (LerpValue > 1)
				{
				LerpValue = 1;
				counter++;
				Randombool=true;
				}
				else if ( LerpValue < 0) 
				{
				LerpValue=0;
				counter++;
				Randombool=false;
				}

			// ChildeList needs at least ten entries for this and for the star count.
			ParticelEffect.transform.position = Vector3.Lerp (ChildeList[0].transform.position, ChildeList [9].transform.position, LerpValue);
		} 
		if (AddStar) 
		{
			// The first star after a full row hides the previous ten.
			if (BalloonPoped==0 && ChildeList[0].activeSelf)
			{
				for(int i =0; i < ChildeList.Length;i++)
				{
					ChildeList[i].SetActive(false);
				}
			}
			ChildeList [BalloonPoped].SetActive (true);
			ChildeList [BalloonPoped].GetComponent<SpriteRenderer>().sprite = SpriteList [(int)PopTypeVariable];
			AddStar = false;
			BalloonPoped++;
			// Wraps back to slot 0 and starts the celebration once ten stars are shown.
			if (BalloonPoped >= 10)
			{
				BalloonPoped = 0 ;
				showParticel = true;
				ParticelEffect.particleSystem.Play();
			}
		}

    }
	void ClearData()
	{
		foreach (GameObject child in ChildeList)
		{
		}
	}

}
