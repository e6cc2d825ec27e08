/*
 * Drags one object at a time, using the first touch or, when there are no touches, the left mouse
 * button. A press with nothing held picks the object hit by a 100-unit ray. While the object is
 * held, it follows the pointer at z -1. Releasing clears the selection, and DetectionScript reads
 * that as the drop.
 */
using UnityEngine;

public class ShapeMovment : MonoBehaviour {
	public Camera MainCamera;
	public GameObject SelectedObject;
	public GameObject Hole1Object;
	public GameObject Hole2Object;
	public GameObject Hole3Object;
	// Use this for initialization
	void Start () 
	{

	}
	

	// Update is called once per frame
	void Update () 
	{
		if(SelectedObject)
		{
			// A shape placed by DetectionScript is let go at once. Its collider is off, so the ray
			// cannot pick it again.
			if(SelectedObject.GetComponent<ShapeMoverScript>().AtEnd==true)
				SelectedObject = null;
		}

		if(Input.touchCount!=0)
		{
			Ray ray = MainCamera.ScreenPointToRay(Input.touches[0].position);
			RaycastHit hit;
			// int.MinValue has only bit 31 set, so the ray hits layer 31 alone.
			int layermask = int.MinValue;

			if(!SelectedObject)
			{
				if(Physics.Raycast(ray,out hit,100.0f,layermask))
				{
					SelectedObject = hit.transform.gameObject;
				}
			}
			else
			{
				// The point 10 units from the camera gives x and y; z is then fixed at -1.
				SelectedObject.transform.position = MainCamera.ScreenToWorldPoint( new Vector3(Input.touches[0].position.x,Input.touches[0].position.y,10) );
				SelectedObject.transform.position = new Vector3(SelectedObject.transform.position.x,SelectedObject.transform.position.y, -1.0f);
			}
		}
		else if(Input.GetMouseButton(0)) 
		{
			Ray ray = MainCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			int layermask = int.MinValue;

			if(!SelectedObject)
			{
				if(Physics.Raycast(ray,out hit,100.0f,layermask))
				{
					SelectedObject = hit.transform.gameObject;
				}
			}
			else
			{

				SelectedObject.transform.position = MainCamera.ScreenToWorldPoint (Input.mousePosition+new Vector3(0,0,10) );
				SelectedObject.transform.position = new Vector3(SelectedObject.transform.position.x,SelectedObject.transform.position.y,-1);

			}

		}
		else
		{
			SelectedObject = null;
		}
	}
}
