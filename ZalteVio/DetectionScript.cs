/*
 * Runs on a drop target. Each frame it watches the object ShapeMovment holds, and records both the
 * last object held and the first held object whose tag equals this target's tag. When nothing is
 * held, a matching shape released within 3 units is snapped onto this target. It is then counted
 * in ShapeSpawner.CorrectShapes, plays its sound and particles, and is flagged AtEnd. A
 * non-matching shape released within 3 units is sent back to a spawn position, and this still
 * happens after a match.
 */
using UnityEngine;

public class DetectionScript : MonoBehaviour {
	public GameObject Spawner;
	public GameObject MovmentManager;
	GameObject CorrectShape;
	GameObject LastShape;
	/// <summary>
	/// Set when a matching shape is placed, and never set back to false in this class, so this
	/// target counts at most one shape.
	/// </summary>
	public bool FoundShape;
	// Use this for initialization
	void Start () {
		Spawner  = GameObject.Find("SpawnManager");
		MovmentManager = GameObject.Find("MovmentManager");

	}
	
	// Update is called once per frame
	void Update () {
		if(!FoundShape)
		{
			if(MovmentManager.GetComponent<ShapeMovment>().SelectedObject)
			{
				LastShape = MovmentManager.GetComponent<ShapeMovment>().SelectedObject;
				if(this.gameObject.tag == MovmentManager.GetComponent<ShapeMovment>().SelectedObject.tag &&!CorrectShape)
				{
					CorrectShape = MovmentManager.GetComponent<ShapeMovment>().SelectedObject;
				}
			}
			else
			{
				if(CorrectShape)
				{
					if((CorrectShape.transform.position-this.transform.position).magnitude<3.0f)
					{
						FoundShape = true;
					Spawner.GetComponent<ShapeSpawner>().CorrectShapes +=1;
						// The shape takes the target's x and y, with z one unit lower.
						CorrectShape.transform.position = new Vector3(this.transform.position.x,this.transform.position.y,this.transform.position.z-1);					
						CorrectShape.audio.Play();
						CorrectShape.particleSystem.Play();
						CorrectShape.GetComponent<ShapeMoverScript>().AtEnd = true;
						CorrectShape.collider.enabled= false;
					}
				}
				if(LastShape!=CorrectShape)
				{
					if((LastShape.transform.position-this.transform.position).magnitude<3.0f)
					{
						// Only ObjList slots 3 to 5 are searched. Slot i sends the shape to
						// SpawnPosFull[i - 3], so slot 4 goes to position 1.
						for(int i=3;i<6;i++)
						{
							if(Spawner.GetComponent<ShapeSpawner>().ObjList[i] == LastShape)
							{
								LastShape.transform.position= Spawner.GetComponent<ShapeSpawner>().SpawnPosFull[i-3];
								MovmentManager.audio.Play();
								break;
							}
						}
					}
				}
			}
		}
		else
		{
			if(MovmentManager.GetComponent<ShapeMovment>().SelectedObject)
			{
				LastShape = MovmentManager.GetComponent<ShapeMovment>().SelectedObject;
				if(this.gameObject.tag == MovmentManager.GetComponent<ShapeMovment>().SelectedObject.tag &&!CorrectShape)
				{
					CorrectShape = MovmentManager.GetComponent<ShapeMovment>().SelectedObject;
				}
			}
			else
			{
				if(LastShape!=CorrectShape)
				{
					if((LastShape.transform.position-this.transform.position).magnitude<3.0f)
					{
						for(int i=3;i<6;i++)
						{
							if(Spawner.GetComponent<ShapeSpawner>().ObjList[i] == LastShape)
							{
								LastShape.transform.position= Spawner.GetComponent<ShapeSpawner>().SpawnPosFull[i-3];
								MovmentManager.audio.Play();
								break;
							}
						}
					}
				}
			}
		}

	}
}
