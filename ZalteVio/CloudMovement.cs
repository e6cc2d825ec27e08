using UnityEngine;


public class CloudMovement : MonoBehaviour
{
	/// <summary>
	/// The speed form the cloud 1
	/// </summary>
	public float SpeedCloud1;
	/// <summary>
	/// The speed form the cloud 2 
	/// </summary>
	public float SpeedCloud2;
	/// <summary>
	/// The speed form the cloud 3 
	/// </summary>
	public float SpeedCloud3;
	/// <summary>
	/// The speed form the cloud 4 
	/// </summary>
	public float SpeedCloud4;
	/// <summary>
	/// The sprite form the cloud
	/// </summary>
	public Sprite CloudSprite;
	/// <summary>
	/// The sprite form the cloud in star form
	/// </summary>
	public Sprite StarSprite;

	/// <summary>
	/// Resets the positon form the cloud so it looks like it moving;
	/// </summary>

	private Vector3 CloudStart;
	// Use this for initialization
	void Start()
	{
		// Clouds that pass x = -14.5 jump back to x = 14.5 at their original height.
		CloudStart = new Vector3 (14.5f, transform.position.y, transform.position.z);
	}

	// Update is called once per frame
	void Update()
	{
		if (transform.position.x <= -14.5f)
		{
			transform.position = CloudStart;
		}
		// The object's name picks its speed, which is halved. An object with any other name never
		// moves.
		if (gameObject.name == "Cloud1")
		{
			transform.position = new Vector3 (transform.position.x - ((SpeedCloud1 / 2) *Time.deltaTime), transform.position.y, transform.position.z);
		}
		if (gameObject.name == "Cloud2")
		{
			transform.position = new Vector3 (transform.position.x - ((SpeedCloud2 / 2) *Time.deltaTime), transform.position.y, transform.position.z);
		}
		if (gameObject.name == "Cloud3")
		{
			transform.position = new Vector3 (transform.position.x - ((SpeedCloud3 / 2) *Time.deltaTime), transform.position.y, transform.position.z);
		}
		if (gameObject.name == "Cloud4")
		{
			transform.position = new Vector3 (transform.position.x - ((SpeedCloud4 / 2) *Time.deltaTime), transform.position.y, transform.position.z);
		}

	}

	/// <summary>
	/// Swaps the sprite on this object's SpriteRenderer.
	/// </summary>
	public void ChangeSprite(Sprite SelectedSprite)
	{
        transform.GetComponent<SpriteRenderer>().sprite = SelectedSprite;
	}
}
