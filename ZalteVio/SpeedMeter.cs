/*
 * Drives a gauge needle: CurrentDegree grows at speed degrees per second and is held near ±120, a
 * cosine adds a wobble of up to 1 degree, and the result plus 110 becomes the z rotation; other
 * code lowers CurrentDegree to drop the needle.
 */
using UnityEngine;

public class SpeedMeter : MonoBehaviour {

	private float Timmer = 0;

	public float OldSpeed;
	public float Offset;


	public float CurrentDegree;

	public float speed;

	void Start () {
		Timmer += Offset;
		OldSpeed = speed;
	}

	void Update () {
		Timmer += Time.deltaTime * speed/4f ;
		CurrentDegree += Time.deltaTime * speed;
		if(CurrentDegree > 120 && CurrentDegree < 220){
			CurrentDegree = 120;
		}
		else if(CurrentDegree < -120){
			CurrentDegree = -120;
		}
		
		Quaternion Q = transform.localRotation;
		float angle = CurrentDegree + Mathf.Cos(Timmer);
		//We add the vaibrating
		if(angle > 180 && angle < 220){
			angle = 180;
		}
		else if(angle < 280 && angle > 230){
			angle = 230;
		}
		
		Q.eulerAngles = new Vector3(0,0, angle + 110); 
		transform.localRotation = Q;
	}
}
